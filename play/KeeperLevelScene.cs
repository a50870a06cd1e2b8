/*
 * Builds the keeper's house scene in code. The house is made of primitives coloured by Mat. The
 * keeper gets a character controller and the main camera. Each interactive prop has its
 * Interactable events wired straight to methods on its own behaviour: the furnace, the oil lamp,
 * the doors, the storm door and the mirror. The helpers Prim, Obj, Mat, Clip and AddLight come
 * from the shared Scenes class, and most props are placed in world space with no parent.
 * BuildKeeperLevel creates the single KeeperTasksManager before the oil cans so their listeners
 * can capture it, calls the per-prop builders, and ends with the music player and journal.
 */
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// 1 KeeperLevel, the keeper's house: a room of x, z in -4..4 with the furnace ahead (+Z), the
    /// woodpile on the left, the table with the oil cans on the right, the storm door in the right
    /// wall, the porch door in the back wall, and a porch outside it.
    /// </summary>
    static void BuildKeeperLevel()
    {
        // Shared by every wooden prop, including the furnace body, which receives it as its brick
        // parameter.
        var wood = Mat("Wood", new Color(0.42f, 0.29f, 0.18f));
        var plaster = Mat("Plaster", new Color(0.72f, 0.68f, 0.6f));

        var house = new GameObject("House").transform;
        // Walls are 0.2 thick and centred at ±4.1, so their inner faces sit at ±4.0 and the 8.4
        // floor reaches under them. The porch floor, centred at z -7 and 5.4 long, runs from -9.7
        // to -4.3, just past the back wall's outer face at -4.2.
        Prim(PrimitiveType.Cube, "Floor", house, new Vector3(0f, -0.1f, 0f), new Vector3(8.4f, 0.2f, 8.4f));
        Prim(PrimitiveType.Cube, "Wall_Front", house, new Vector3(0f, 1.5f, 4.1f), new Vector3(8.4f, 3f, 0.2f));
        Prim(PrimitiveType.Cube, "Wall_Back", house, new Vector3(0f, 1.5f, -4.1f), new Vector3(8.4f, 3f, 0.2f));
        Prim(PrimitiveType.Cube, "Wall_Left", house, new Vector3(-4.1f, 1.5f, 0f), new Vector3(0.2f, 3f, 8.4f));
        Prim(PrimitiveType.Cube, "Wall_Right", house, new Vector3(4.1f, 1.5f, 0f), new Vector3(0.2f, 3f, 8.4f));
        Prim(PrimitiveType.Cube, "PorchFloor", house, new Vector3(0f, -0.1f, -7f), new Vector3(4f, 0.2f, 5.4f));
        // Runs after all six house parts exist, so only they turn plaster; anything parented under
        // house later would keep the default material.
        foreach (var r in house.GetComponentsInChildren<Renderer>()) r.sharedMaterial = plaster;

        // The keeper: capsule body, camera at eye height.
        var keeper = new GameObject("Keeper");
        // Starts 2 m toward the back wall from the centre, with default rotation facing +Z toward
        // the furnace.
        keeper.transform.position = new Vector3(0f, 0f, -2f);
        var cc = keeper.AddComponent<CharacterController>();
        // With a height of 1.8, a centre at 0.9 puts the capsule's bottom at the transform's
        // origin, so the keeper's position is his feet on the floor top at y 0.
        cc.center = new Vector3(0f, 0.9f, 0f);
        cc.height = 1.8f;
        cc.radius = 0.3f;
        // A child of the keeper at eye height, so it moves with the CharacterController;
        // AddMainCamera also tags it and gives it the scene's only audio listener.
        var keeperCam = AddMainCamera(Obj("KeeperCamera", keeper.transform, new Vector3(0f, 1.65f, 0f)));
        // A near plane of 0.05, well under Unity's default 0.3, lets the camera come within a few
        // centimetres of props without cutting into them.
        keeperCam.nearClipPlane = 0.05f;
        var controller = keeper.AddComponent<KeeperController>();
        controller.playerCamera = keeperCam;
        var interaction = keeper.AddComponent<KeeperInteraction>();
        interaction.viewCamera = keeperCam;
        // The interaction UI lives on its own object and is reached only through the reference set
        // below.
        var ui = new GameObject("KeeperInteractionUI").AddComponent<KeeperInteractionUI>();
        interaction.interactionUI = ui;

        // Must exist before the oil cans are built, because their activate listeners call
        // CollectOilCan on this one instance.
        var tasks = new GameObject("KeeperTasksManager").AddComponent<KeeperTasksManager>();

        BuildFurnace(wood);

        // The woodpile: three logs stacked on a bench, lying along X.
        Prim(PrimitiveType.Cube, "WoodBench", null, new Vector3(-1.4f, 0.25f, 1f), new Vector3(0.8f, 0.5f, 0.6f)).GetComponent<Renderer>().sharedMaterial = wood;
        // Three logs, the same count as the three placedLogSlots the furnace gets.
        for (int i = 0; i < 3; i++)
        {
            // A unit cylinder is 2 tall with radius 0.5, so this scale makes a log 0.16 thick and
            // 0.7 long. The first centre, 0.58, is the bench top (0.5) plus the radius (0.08), and
            // each next log rises by one diameter: 0.58, 0.74, 0.90.
            var log = Prim(PrimitiveType.Cylinder, "Firewood_" + (i + 1), null, new Vector3(-1.4f, 0.58f + i * 0.16f, 1f), new Vector3(0.16f, 0.35f, 0.16f));
            // Turning 90° about Z lays the cylinder's axis along X.
            log.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
            log.GetComponent<Renderer>().sharedMaterial = wood;
            var body = log.AddComponent<Rigidbody>();
            body.mass = 1.5f;
            // Kinematic, so gravity and collisions leave the stack in place; the mass only matters
            // once the body is made non-kinematic.
            body.isKinematic = true;
            var item = log.AddComponent<Interactable>();
            // Logs are pickup-only; activation is switched off for them.
            item.allowActivate = false;
            item.allowPickup = true;
            item.itemTag = "Firewood";
            item.displayName = "Полено";
            item.pickupSound = Clip("WoodPickup");
            item.dropSound = Clip("WoodDrop");
        }

        // The table with the two oil cans and the oil lamp.
        Prim(PrimitiveType.Cube, "Table", null, new Vector3(2.6f, 0.4f, 0.6f), new Vector3(1.2f, 0.8f, 1.8f)).GetComponent<Renderer>().sharedMaterial = wood;
        var tin = Mat("OilCanTin", new Color(0.55f, 0.12f, 0.1f));
        for (int i = 0; i < 2; i++)
        {
            // A cylinder 0.3 tall centred at 0.95 stands on the table top at 0.8 (centre 0.4 plus
            // half of 0.8). The two cans sit at x 2.3 and 2.8.
            var can = Prim(PrimitiveType.Cylinder, "OilCan_" + (i + 1), null, new Vector3(2.3f + i * 0.5f, 0.95f, 1f), new Vector3(0.2f, 0.15f, 0.2f));
            can.GetComponent<Renderer>().sharedMaterial = tin;
            var item = can.AddComponent<Interactable>();
            item.displayName = "Керосин";
            item.activateSound = Clip("OilCanPickup");
            // Listeners run in the order they were added, so the task manager counts the can
            // before the can hides itself. Because can is declared inside the loop body, each
            // lambda captures its own can.
            item.onActivate.AddListener(_ => tasks.CollectOilCan());
            item.onActivate.AddListener(_ => can.SetActive(false));
        }
        // The lamp's base is at y 0.8, on the table top, toward the back end of the table.
        BuildOilLamp(new Vector3(2.6f, 0.8f, -0.1f));

        // The storm door in the right wall.
        var stormDoor = Prim(PrimitiveType.Cube, "StormDoor", null, new Vector3(3.97f, 1f, -2f), new Vector3(0.06f, 2f, 1f));
        // Centred at x 3.97 and 0.06 thick, the door spans 3.94 to 4.0, so its back is flush with
        // the right wall's inner face. Its y of 1 with height 2 runs it from the floor to 2 m.
        stormDoor.GetComponent<Renderer>().sharedMaterial = wood;
        var storm = stormDoor.AddComponent<StormDoorInteractable>();
        var stormItem = stormDoor.AddComponent<Interactable>();
        stormItem.displayName = "Дверь на маяк";
        // Activating the door calls LoadStormScene on the StormDoorInteractable on the same
        // object.
        stormItem.onActivate.AddListener(storm.LoadStormScene);

        // The porch door and its way back, with a fade.
        var inside = new GameObject("HouseDestination");
        // Just inside the back wall. The default rotation means the keeper arrives facing +Z into
        // the room.
        inside.transform.position = new Vector3(0f, 0f, -3f);
        var outside = new GameObject("DoorDestination");
        // Out on the porch, turned 180° so the keeper arrives facing -Z, away from the house.
        outside.transform.SetPositionAndRotation(new Vector3(0f, 0f, -6f), Quaternion.Euler(0f, 180f, 0f));
        // Door sits on the back wall's inner face (-4.0) and sends the keeper outside. PorchDoor,
        // at -4.23, sits on the outer face (-4.2) and sends him back in, so each door leads to the
        // other's side.
        BuildDoor("Door", new Vector3(0f, 1f, -3.97f), outside.transform, wood);
        BuildDoor("PorchDoor", new Vector3(0f, 1f, -4.23f), inside.transform, wood);

        // The bed's top is at 0.5 (centre 0.25, height 0.5), in the back-left corner.
        var bed = Prim(PrimitiveType.Cube, "Bed", null, new Vector3(-3f, 0.25f, -2.8f), new Vector3(1.4f, 0.5f, 2.2f));
        bed.GetComponent<Renderer>().sharedMaterial = wood;
        bed.AddComponent<BedRestInteractable>();

        // The old keeper asleep on the bed, shown only on the young keeper's evening.
        var sleeper = Prim(PrimitiveType.Capsule, "SleepingKeeper", null, new Vector3(-3f, 0.75f, -2.8f), new Vector3(0.5f, 0.8f, 0.5f));
        // A capsule of y scale 0.8 is 1.6 long with radius 0.25. Tipped 90° about X it lies along
        // Z, and a centre at 0.75 rests it on the bed top at 0.5.
        sleeper.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        // DestroyImmediate removes the collider at once rather than at frame end, so only the bed
        // beneath collides.
        Object.DestroyImmediate(sleeper.GetComponent<Collider>());
        sleeper.AddComponent<SleepingBreathing>();

        BuildChairs(wood);
        BuildMirror();

        // Added last, with this scene's own track.
        AddMusicAndJournal("KeeperHouseTheme");
    }

    /// <summary>
    /// Every furnace part is placed relative to the root at (0, 0.7, 3.2), so moving the root moves
    /// the whole hearth. The material passed in is the wood material from BuildKeeperLevel.
    /// </summary>
    static void BuildFurnace(Material brick)
    {
        var root = new GameObject("Furnace");
        root.transform.position = new Vector3(0f, 0.7f, 3.2f);
        // Local y 0.1 puts the body's centre at world y 0.8; with height 1.6 it spans floor to
        // 1.6. Its depth of 1.2 ends at z 3.8, short of the front wall at 4.0.
        Prim(PrimitiveType.Cube, "FurnaceBody", root.transform, new Vector3(0f, 0.1f, 0f), new Vector3(1.4f, 1.6f, 1.2f)).GetComponent<Renderer>().sharedMaterial = brick;

        var furnace = root.AddComponent<HearthFurnace>();
        // Three slots, matching the three logs; slot i is filled by the loop below.
        furnace.placedLogSlots = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            // Slots sit at local x -0.3, 0 and 0.3 and world y 0.25, each 0.6 long.
            var slot = Prim(PrimitiveType.Cylinder, "LogSlot_" + (i + 1), root.transform, new Vector3(-0.3f + i * 0.3f, -0.45f, 0f), new Vector3(0.16f, 0.3f, 0.16f));
            // Rotated about X so each slot lies along Z, pointing into the furnace.
            slot.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            slot.GetComponent<Renderer>().sharedMaterial = brick;
            // No collider, so only the furnace body collides.
            Object.DestroyImmediate(slot.GetComponent<Collider>());
            furnace.placedLogSlots[i] = slot;
        }
        // At world y 0.4, inside the body; its collider is removed like the slots'.
        var fire = Prim(PrimitiveType.Sphere, "HearthFire", root.transform, new Vector3(0f, -0.3f, 0f), new Vector3(0.6f, 0.45f, 0.4f));
        Object.DestroyImmediate(fire.GetComponent<Collider>());
        furnace.fireVisual = fire;
        // The light sits at world z 2.4, in front of the body's front face at 2.6. It starts at
        // intensity 0, so the hearth gives no light when the scene opens, and its range of 8 spans
        // the 8 m room.
        furnace.fireLight = AddLight(Obj("HearthLight", root.transform, new Vector3(0f, -0.2f, -0.8f)), LightType.Point, new Color(1f, 0.6f, 0.3f), 0f, 8f);
        furnace.charredWoodMaterial = Mat("CharredWood", new Color(0.08f, 0.07f, 0.06f));
        furnace.addWoodClip = Clip("AddWood");
        furnace.igniteClip = Clip("Ignite");
        var loop = root.AddComponent<AudioSource>();
        loop.clip = Clip("FireLoop");
        loop.loop = true;
        // The loop source lives on the root and does not start on its own; it stays silent until
        // played through loopFireAudio.
        loop.playOnAwake = false;
        furnace.loopFireAudio = loop;

        var item = root.AddComponent<Interactable>();
        item.displayName = "Печь";
        // Activating the furnace calls TryAddHeldFirewood.
        item.onActivate.AddListener(furnace.TryAddHeldFirewood);
    }

    static void BuildOilLamp(Vector3 pos)
    {
        var root = new GameObject("OilLamp");
        root.transform.position = pos;
        // Body 0.3 tall, centred at 0.15, so its base rests at pos.
        var body = Prim(PrimitiveType.Cylinder, "LampBody", root.transform, new Vector3(0f, 0.15f, 0f), new Vector3(0.15f, 0.15f, 0.15f));
        var lit = Mat("WickLit", new Color(1f, 0.8f, 0.4f));
        var unlit = Mat("WickUnlit", new Color(0.1f, 0.1f, 0.1f));
        var renderer = body.GetComponent<Renderer>();
        // The second material slot starts with the lit wick material. The toggle later receives
        // this renderer together with both wick materials.
        renderer.sharedMaterials = new[] { Mat("Brass", new Color(0.7f, 0.55f, 0.25f)), lit };
        var flame = Prim(PrimitiveType.Sphere, "Flame", root.transform, new Vector3(0f, 0.38f, 0f), new Vector3(0.06f, 0.09f, 0.06f));
        // The flame is visual only.
        Object.DestroyImmediate(flame.GetComponent<Collider>());

        var toggle = root.AddComponent<OilLampToggle>();
        // The light sits 0.4 above the base, at the flame, with intensity 1.5 and range 6.
        toggle.lampLight = AddLight(Obj("LampLight", root.transform, new Vector3(0f, 0.4f, 0f)), LightType.Point, new Color(1f, 0.78f, 0.45f), 1.5f, 6f);
        toggle.flameObjects = new[] { flame };
        toggle.lampRenderer = renderer;
        toggle.litMaterial = lit;
        toggle.unlitMaterial = unlit;
        toggle.lightOnClip = Clip("LampOn");
        toggle.lightOffClip = Clip("LampOff");

        var item = root.AddComponent<Interactable>();
        item.displayName = "Керосиновая лампа";
        item.onActivate.AddListener(toggle.Toggle);
    }

    /// <summary>
    /// Builds a door that moves the keeper to destination. It is a 1×2×0.06 panel with a
    /// DoorTeleport holding the target and an Interactable whose activation, with a fade, calls
    /// Teleport.
    /// </summary>
    static void BuildDoor(string name, Vector3 pos, Transform destination, Material wood)
    {
        // With no parent, pos is a world position.
        var door = Prim(PrimitiveType.Cube, name, null, pos, new Vector3(1f, 2f, 0.06f));
        door.GetComponent<Renderer>().sharedMaterial = wood;
        var teleport = door.AddComponent<DoorTeleport>();
        teleport.destination = destination;
        var item = door.AddComponent<Interactable>();
        item.displayName = "Дверь";
        item.useFadeOnActivate = true;
        item.activateSound = Clip("DoorCreak");
        item.onActivate.AddListener(teleport.Teleport);
    }

    static void BuildChairs(Material wood)
    {
        var oldChair = Prim(PrimitiveType.Cube, "OldChair", null, new Vector3(1.3f, 0.25f, 2.2f), new Vector3(0.5f, 0.5f, 0.5f));
        oldChair.GetComponent<Renderer>().sharedMaterial = wood;

        // Shares the old chair's position but is slightly larger (0.55 against 0.5), so it
        // encloses the old one.
        var chair = Prim(PrimitiveType.Cube, "Chair_new", null, new Vector3(1.3f, 0.25f, 2.2f), new Vector3(0.55f, 0.5f, 0.55f));
        chair.GetComponent<Renderer>().sharedMaterial = wood;
        var rest = chair.AddComponent<ChairRestInteractable>();
        // The old chair goes to the rest behaviour as the object to disable.
        rest.oldChairToDisable = oldChair;
        rest.mainMenuSceneName = "KeeperLevel";

        // Bare marker transforms with only a name and a position. The sit point is 0.6 above the
        // chair top, and the view point is at the furnace root.
        new GameObject("PointPechkaSit").transform.position = new Vector3(1.3f, 1.1f, 2.1f);
        new GameObject("PointPechkaView").transform.position = new Vector3(0f, 0.5f, 3.2f);
    }

    static void BuildMirror()
    {
        // On the left wall's inner face, opposite the storm door, at eye height 1.6.
        var mirror = Prim(PrimitiveType.Cube, "Mirror", null, new Vector3(-3.97f, 1.6f, -2f), new Vector3(0.06f, 0.9f, 0.6f));
        var egg = mirror.AddComponent<MirrorEasterEgg>();
        // GetComponent returns null when there is no Interactable. So an Interactable must already
        // be on the mirror once MirrorEasterEgg is added, or this line throws.
        mirror.GetComponent<Interactable>().displayName = "Зеркало";

        // The dark room the mirror camera looks into, away from the house.
        var head = Prim(PrimitiveType.Sphere, "MirrorHead", null, new Vector3(40f, 1.6f, 0.2f), new Vector3(0.5f, 0.6f, 0.5f));
        // The head stands at x 40, 36 m beyond the house's right wall, so the house's own lights
        // do not reach it.
        head.GetComponent<Renderer>().sharedMaterial = Mat("KeeperHead", Color.white);
        var camGo = new GameObject("MirrorCamera");
        // The camera stands 1.2 m in front of the head. With default rotation it looks along +Z
        // straight at the head at z 0.2.
        camGo.transform.position = new Vector3(40f, 1.6f, -1f);
        var cam = camGo.AddComponent<Camera>();
        // A solid black clear means only the head and its light show in the mirror image.
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = Color.black;
        var lightGo = new GameObject("MirrorLight");
        // Between the camera and the head, 0.6 above eye level, tipped 40° down toward the face.
        lightGo.transform.SetPositionAndRotation(new Vector3(40f, 2.2f, -0.6f), Quaternion.Euler(40f, 0f, 0f));
        egg.mirrorCamera = cam;
        egg.headRenderer = head.GetComponent<Renderer>();
        egg.mirrorLight = AddLight(lightGo, LightType.Spot, new Color(1f, 0.85f, 0.7f), 2f, 6f);
        // Two 2×2 textures named for the old and the young keeper's faces.
        egg.oldKeeperTexture = new Texture2D(2, 2) { name = "OldKeeperFace" };
        egg.youngKeeperTexture = new Texture2D(2, 2) { name = "YoungKeeperFace" };
    }
}
