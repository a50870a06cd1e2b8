/*
 * Generates a seeded obstacle course on a grid of steps (rows along the course) by lanes (columns
 * across it). It first marks water cells that must stay clear: a winding main route and, on wide
 * enough grids, a second branch that leaves and rejoins it. It then scatters rocks into the
 * remaining interior cells and adds perimeter walls. All rocks go into one vertex-coloured mesh
 * that also serves as the collider. Start buoys, a finish harbor and a distance-checked finish
 * trigger are built last, and lighthouse objects are optionally moved to line up with the start.
 * Every generated object hangs under generatedRoot. StartPosition and GoalPosition are set by
 * Generate, so MoveBoatToStart and AlignLighthouseToStart depend on it having run first.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a seeded rock obstacle course from a start gate to a finish harbor (+Z by default).
/// </summary>
public class SeaMapGenerator : MonoBehaviour
{
    /// <summary>
    /// CellPosition maps increasing step to world -X for RightToLeftNegX and to world +Z for
    /// ForwardPosZ; CourseForward returns the matching direction.
    /// </summary>
    public enum CourseAxis
    {
        RightToLeftNegX = 0,
        ForwardPosZ = 1
    }

    [Header("Course Layout")]
    public CourseAxis axis = CourseAxis.ForwardPosZ;
    /// <summary>
    /// In play mode Generate may overwrite this from GameManager; any value below 6 makes Generate
    /// return without building anything.
    /// </summary>
    [Min(6)] public int stepsAlongCourse = 34;
    /// <summary>
    /// The start lane is lanesAcross / 2, so the default 16 lanes start the course in lane 8.
    /// </summary>
    [Min(5)] public int lanesAcross = 16;
    /// <summary>
    /// World units per grid cell; it also scales rock jitter, landmark and wall rock radii, buoy
    /// spacing and the harbor width.
    /// </summary>
    [Min(10f)] public float cellSize = 16f;
    /// <summary>
    /// Seeds the single System.Random that makes every layout draw, so equal settings and an equal
    /// seed give the same map.
    /// </summary>
    public int seed = 12345;
    /// <summary>
    /// Chance that each dry cell outside the landmark rows gets a rock.
    /// </summary>
    [Range(0.15f, 0.9f)] public float rockChance = 0.325f;
    public bool addPerimeterWalls = true;
    /// <summary>
    /// How many cells behind step 0 the back wall sits; values below 1 are treated as 1.
    /// </summary>
    [Min(1)] public int startBackWallMarginCells = 3;
    public bool generateOnStart = true;
    public bool placeBoatAtStart = true;

    [Header("Difficulty Length")]
    public bool scaleLengthByDifficulty = true;
    [Min(8)] public int easySteps = 26;
    [Min(8)] public int mediumSteps = 34;
    [Min(8)] public int hardSteps = 38;

    [Header("Lighthouse Auto-Placement")]
    public bool alignLighthouseToStart = true;
    /// <summary>
    /// Added to StartPosition.z, which is world Z on both axes, so on the -X axis it shifts across
    /// the lanes rather than along the course.
    /// </summary>
    public float lighthouseZOffset = 0f;
    /// <summary>
    /// Y of every cell position; rock centers are placed 0.8 below it.
    /// </summary>
    public float waterLevel = 0f;

    [Header("Rock Shape")]
    [Min(4f)] public float minRockRadius = 5.8f;
    /// <summary>
    /// Also used as the lower end (0.95 times) of the landmark-row radius range.
    /// </summary>
    [Min(5f)] public float maxRockRadius = 8.8f;
    [Min(3f)] public float minRockHeight = 5f;
    [Min(4f)] public float maxRockHeight = 13f;
    public Material rockMaterial;

    [Header("Markers & Goal")]
    [Min(8f)] public float finishTriggerRadius = 16f;
    public Color startBuoyColor = new Color(1f, 0.82f, 0.44f);
    public Color finishBeaconColor = new Color(1f, 0.76f, 0.36f);

    [Header("Gizmos")]
    public bool showGrid = false;

    /// <summary>
    /// Parent of everything Generate builds. It is serialized so a map built in the editor can
    /// still be cleared later, and hidden because it is managed only by code.
    /// </summary>
    [SerializeField, HideInInspector] private Transform generatedRoot;

    /// <summary>
    /// Both positions stay at their defaults until Generate reaches the point where it assigns
    /// them.
    /// </summary>
    public Vector3 StartPosition { get; private set; }
    public Vector3 GoalPosition { get; private set; }

    public Vector3 CourseForward =>
        axis == CourseAxis.RightToLeftNegX ? Vector3.left : Vector3.forward;

    /// <summary>
    /// When generation is enabled, builds the map and then optionally puts the boat at the new
    /// start.
    /// </summary>
    private void Start()
    {
        if (generateOnStart)
        {
            Generate();
            if (placeBoatAtStart)
                MoveBoatToStart();
        }
    }

    /// <summary>
    /// Int Random.Range excludes its maximum, so the seed falls in 1000 to 999998. The boat is
    /// moved no matter what placeBoatAtStart says.
    /// </summary>
    public void RegenerateRandom()
    {
        seed = UnityEngine.Random.Range(1000, 999999);
        Generate();
        MoveBoatToStart();
    }

    /// <summary>
    /// Keeps the boat's current height and faces it down the course. It also re-enables movement
    /// and resets the drag multiplier. Does nothing when no BoatMovement exists.
    /// </summary>
    public void MoveBoatToStart()
    {
        BoatMovement boat = FindFirstObjectByType<BoatMovement>();
        if (boat == null)
            return;
        Vector3 p = StartPosition;
        p.y = boat.transform.position.y;
        boat.transform.position = p;
        boat.transform.rotation = Quaternion.LookRotation(CourseForward, Vector3.up);
        boat.enabled = true;
        boat.externalDragMultiplier = 1f;
    }

    /// <summary>
    /// Order matters throughout: the grid of clear cells is finished before any rock is placed, and
    /// the start and goal positions are set before the gates and lighthouse use them.
    /// </summary>
    [ContextMenu("Generate Map")]
    public void Generate()
    {
        // Free play with at least 6 route steps takes its length from GameManager. Otherwise the
        // difficulty decides, with any value other than Easy or Hard falling back to mediumSteps.
        if (Application.isPlaying && scaleLengthByDifficulty && GameManager.Instance != null)
        {
            if (GameManager.Instance.IsFreePlayMode && GameManager.Instance.RouteSteps >= 6)
            {
                stepsAlongCourse = GameManager.Instance.RouteSteps;
            }
            else
            {
                int difficultySteps = GameManager.Instance.Difficulty switch
                {
                    GameDifficulty.Easy => easySteps,
                    GameDifficulty.Hard => hardSteps,
                    _ => mediumSteps
                };
                stepsAlongCourse = difficultySteps;
            }
        }

        // Min attributes only restrain inspector edits, so values set from script or GameManager
        // are checked here.
        if (stepsAlongCourse < 6 || lanesAcross < 5 || cellSize <= 0f)
            return;

        // Removing the previous map first keeps repeated generation from stacking copies.
        ClearGenerated();
        GameObject root = new GameObject("Generated Sea Map");
        generatedRoot = root.transform;
        generatedRoot.SetParent(transform, false);

        // Every random draw below comes from rng in a fixed order. Adding, removing or reordering
        // a draw changes the layout produced by every existing seed.
        var rng = new System.Random(seed);
        // A true cell is kept free of interior rocks.
        bool[,] water = new bool[stepsAlongCourse, lanesAcross];

        // goalLane follows the main route row by row and, once the loop ends, holds the lane the
        // finish sits in.
        int startLane = lanesAcross / 2;
        int goalLane = startLane;
        // With curveHold at 2, the first interior row still moves in this random direction, and
        // the direction is first reconsidered on the second interior row.
        int curve = rng.Next(2) == 0 ? -1 : 1;
        int curveHold = 2;

        for (int step = 0; step < stepsAlongCourse; step++)
        {
            water[step, goalLane] = true;

            // Row 0 and the last two rows only mark the current lane, so the route leaves the
            // start straight and enters the finish straight.
            if (step == 0 || step >= stepsAlongCourse - 2)
                continue;

            curveHold--;
            // At lane 1 the route is forced rightward and at lanesAcross - 2 leftward. Otherwise
            // it reverses with 78% chance. A new hold of 2 or 3 rows is drawn, since Next's upper
            // bound is exclusive.
            if (curveHold <= 0 || goalLane <= 1 || goalLane >= lanesAcross - 2)
            {
                if (goalLane <= 1) curve = 1;
                else if (goalLane >= lanesAcross - 2) curve = -1;
                else if (rng.NextDouble() < 0.78) curve = -curve;
                curveHold = rng.Next(2, 4);
            }

            // The clamp keeps the main route within lanes 1 to lanesAcross - 2; with 16 lanes that
            // is lanes 1 to 14, so the outermost lanes never carry it.
            int nextLane = Mathf.Clamp(goalLane + curve, 1, lanesAcross - 2);
            // The new lane is marked in the same row as the old one, so every sideways move leaves
            // two adjacent clear cells rather than a diagonal gap.
            if (nextLane != goalLane)
            {
                water[step, nextLane] = true;
                goalLane = nextLane;
                water[step, goalLane] = true;
            }
        }

        // Add a more winding S-route so the map has clear navigation lanes, not just one curved hallway.
        if (lanesAcross >= 6 && stepsAlongCourse >= 7)
        {
            // With 34 steps, divergeStep = 8 and mergeStep = min(32, 33 - 8) = 25.
            int divergeStep = Mathf.Max(1, stepsAlongCourse / 4);
            int mergeStep = Mathf.Min(stepsAlongCourse - 2, stepsAlongCourse - 1 - (stepsAlongCourse / 4));
            // The start lane is always lanesAcross / 2, so the offset comes out as -2: with 16
            // lanes the branch bends to lane 6.
            int offset = startLane >= (lanesAcross / 2) ? -2 : 2;
            int bendLane = Mathf.Clamp(startLane + offset, 0, lanesAcross - 1);

            int fromLane = startLane;
            int dirToBend = bendLane > fromLane ? 1 : -1;
            // Clears the diverge row from the start lane across to the branch lane; the end lane
            // is marked separately because the loop stops before it.
            for (int lane = fromLane; lane != bendLane; lane += dirToBend)
                water[divergeStep, lane] = true;
            water[divergeStep, bendLane] = true;

            // Each row before the merge has a 45% chance of shifting the branch one lane. Both
            // cells are marked in that row. Unlike the main route, the branch may reach lane 0 or
            // the last lane.
            for (int s = divergeStep + 1; s <= mergeStep; s++)
            {
                water[s, bendLane] = true;
                if (s < mergeStep && rng.NextDouble() < 0.45)
                {
                    int bendShift = rng.Next(2) == 0 ? -1 : 1;
                    int newBend = Mathf.Clamp(bendLane + bendShift, 0, lanesAcross - 1);
                    water[s, newBend] = true;
                    bendLane = newBend;
                }
            }

            // goalLane now holds the finish lane, so this row links the branch to the lane the
            // course ends in, which may differ from where the main route passes at mergeStep.
            int dirToGoal = goalLane > bendLane ? 1 : -1;
            for (int lane = bendLane; lane != goalLane; lane += dirToGoal)
                water[mergeStep, lane] = true;
            water[mergeStep, goalLane] = true;
        }

        if (startLane - 1 >= 0)
            water[0, startLane - 1] = true;
        if (startLane + 1 < lanesAcross)
            water[0, startLane + 1] = true;
        if (goalLane - 1 >= 0)
            water[stepsAlongCourse - 1, goalLane - 1] = true;
        if (goalLane + 1 < lanesAcross)
            water[stepsAlongCourse - 1, goalLane + 1] = true;

        // The finish sits in the last row, at the lane the main route ended in.
        StartPosition = CellPosition(0, startLane);
        GoalPosition = CellPosition(stepsAlongCourse - 1, goalLane);

        // Parallel lists for all rocks. AddTri adds three vertices, three colours and three
        // indices per triangle, keeping them in step.
        var verts = new List<Vector3>();
        var cols = new List<Color>();
        var tris = new List<int>();

        // With 34 steps: first = max(2, round(9.52)) = 10, second = max(12, round(19.04)) = 19,
        // finish = min(32, max(21, round(27.2))) = 27. Every dry cell in these rows gets a rock,
        // forming barrier rows that open only at clear cells.
        int firstLandmarkStep = Mathf.Max(2, Mathf.RoundToInt(stepsAlongCourse * 0.28f));
        int secondLandmarkStep = Mathf.Max(firstLandmarkStep + 2, Mathf.RoundToInt(stepsAlongCourse * 0.56f));
        int finishGateStep = Mathf.Min(stepsAlongCourse - 2, Mathf.Max(secondLandmarkStep + 2, Mathf.RoundToInt(stepsAlongCourse * 0.8f)));

        // Rows 0 and the last row are skipped, so they never get interior rocks.
        for (int step = 1; step < stepsAlongCourse - 1; step++)
        {
            bool isLandmarkRow = step == firstLandmarkStep || step == secondLandmarkStep || step == finishGateStep;
            for (int lane = 0; lane < lanesAcross; lane++)
            {
                if (water[step, lane]) continue;

                // Landmark rows skip this draw by short-circuit, so only ordinary rows spend a
                // random number per dry cell.
                if (!isLandmarkRow && rng.NextDouble() >= rockChance)
                    continue;

                Vector3 rockPos = CellPosition(step, lane);
                // Landmark rocks are jittered half as much, keeping the barrier rows even.
                float spreadX = isLandmarkRow ? 0.14f : 0.28f;
                float spreadZ = isLandmarkRow ? 0.14f : 0.28f;
                rockPos.x += (float)(rng.NextDouble() - 0.5) * cellSize * spreadX;
                rockPos.z += (float)(rng.NextDouble() - 0.5) * cellSize * spreadZ;
                rockPos.y = waterLevel - 0.8f;

                // Landmark radii run from 0.95 * maxRockRadius toward 0.52 * cellSize. With
                // defaults that is 8.36 to 8.32, and Lerp works even though the first end is
                // larger.
                float radius = isLandmarkRow
                    ? Mathf.Lerp(maxRockRadius * 0.95f, cellSize * 0.52f, (float)rng.NextDouble())
                    : Mathf.Lerp(minRockRadius, maxRockRadius, (float)rng.NextDouble());
                float height = Mathf.Lerp(minRockHeight, maxRockHeight, (float)rng.NextDouble());
                float yaw = (float)rng.NextDouble() * Mathf.PI * 2f;
                AddJaggedRock(verts, cols, tris, rockPos, radius, height, yaw, rng);
            }
        }

        if (addPerimeterWalls)
            AddCoursePerimeterRocks(verts, cols, tris, rng, goalLane);

        // Each rock adds 63 vertices, so more than about 1040 rocks would pass the 16-bit index
        // limit; UInt32 indices remove that ceiling.
        if (verts.Count > 0)
        {
            GameObject rocks = new GameObject("CourseRocks");
            rocks.transform.SetParent(generatedRoot, false);
            rocks.transform.position = Vector3.zero;
            rocks.transform.rotation = Quaternion.identity;
            MeshFilter mf = rocks.AddComponent<MeshFilter>();
            MeshRenderer mr = rocks.AddComponent<MeshRenderer>();
            MeshCollider mc = rocks.AddComponent<MeshCollider>();

            Mesh mesh = new Mesh { name = "CourseRocksMesh", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            mesh.SetVertices(verts);
            mesh.SetColors(cols);
            mesh.SetTriangles(tris, 0);
            // No vertices are shared between triangles, so the recalculated normals give flat,
            // faceted shading.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            mf.sharedMesh = mesh;
            // The collider uses the same mesh as the renderer, so what is drawn is what blocks the
            // boat.
            mc.sharedMesh = mesh;
            mr.sharedMaterial = GetRockMaterial();
        }

        CreateStartGate(StartPosition);
        CreateFinishGate(GoalPosition);

        if (alignLighthouseToStart)
            AlignLighthouseToStart();
    }

    /// <summary>
    /// Finds the tower and beam rig by exact object name and returns when neither exists. Only each
    /// object's Z is changed. The rig is then turned horizontally toward a point 24 units down the
    /// course from the start.
    /// </summary>
    public void AlignLighthouseToStart()
    {
        var cliffTower = GameObject.Find("LighthouseCliffTower");
        var beamRig = GameObject.Find("LighthouseRig");

        if (cliffTower == null && beamRig == null)
            return;

        float targetZ = StartPosition.z + lighthouseZOffset;

        if (cliffTower != null)
        {
            Vector3 p = cliffTower.transform.position;
            p.z = targetZ;
            cliffTower.transform.position = p;
        }

        if (beamRig != null)
        {
            Vector3 p = beamRig.transform.position;
            p.z = targetZ;
            beamRig.transform.position = p;

            Vector3 lookTarget = StartPosition + CourseForward * 24f;
            lookTarget.y = p.y;
            Vector3 lookDir = lookTarget - p;
            // Skips the rotation when the rig is almost directly above the look point, where
            // LookRotation would get a near-zero vector.
            if (lookDir.sqrMagnitude > 0.01f)
                beamRig.transform.rotation = Quaternion.LookRotation(lookDir.normalized, Vector3.up);

            // Runs after the rotation so the beam stores the new yaw as its base.
            StormLighthouseBeam beam = beamRig.GetComponent<StormLighthouseBeam>();
            if (beam != null)
                beam.ResetBaseYawFromTransform();
        }
    }

    /// <summary>
    /// Places the walls on grid coordinates just outside the course: lanes -1 and lanesAcross, the
    /// row behind the start and the row past the last step. With a margin of 3, the back wall is at
    /// step -3.
    /// </summary>
    private void AddCoursePerimeterRocks(List<Vector3> verts, List<Color> cols, List<int> tris, System.Random rng, int goalLane)
    {
        int backStep = -Mathf.Max(1, startBackWallMarginCells);
        int frontStep = stepsAlongCourse;

        Vector3 backLeft = CellPosition(backStep, -1);
        Vector3 backRight = CellPosition(backStep, lanesAcross);
        Vector3 frontLeft = CellPosition(frontStep, -1);
        Vector3 frontRight = CellPosition(frontStep, lanesAcross);

        // The two sides and the back are continuous lines. The front is built rock by rock so the
        // goal lane can stay open.
        AddPerimeterLine(verts, cols, tris, backLeft, frontLeft, rng);
        AddPerimeterLine(verts, cols, tris, backRight, frontRight, rng);
        AddPerimeterLine(verts, cols, tris, backLeft, backRight, rng);

        for (int lane = -1; lane <= lanesAcross; lane++)
        {
            // Leaving the goal lane empty is the only opening in the front wall.
            if (lane == goalLane)
                continue;
            Vector3 p = CellPosition(frontStep, lane);
            p.x += (float)(rng.NextDouble() - 0.5) * cellSize * 0.16f;
            p.z += (float)(rng.NextDouble() - 0.5) * cellSize * 0.16f;
            p.y = waterLevel - 0.8f;
            // Rocks next to the opening get a fixed 0.44 * cellSize radius, smaller than the 0.52
            // to 0.7 range of the others. With cellSize 16 that is 7.04 against 8.32 to 11.2,
            // which keeps the gap wide.
            float radius = Mathf.Abs(lane - goalLane) == 1
                ? cellSize * 0.44f
                : cellSize * Mathf.Lerp(0.52f, 0.7f, (float)rng.NextDouble());
            float height = Mathf.Lerp(maxRockHeight * 0.85f, maxRockHeight * 1.4f, (float)rng.NextDouble());
            float yaw = (float)rng.NextDouble() * Mathf.PI * 2f;
            AddJaggedRock(verts, cols, tris, p, radius, height, yaw, rng);
        }
    }

    /// <summary>
    /// Splits the line into n segments and places n + 1 rocks, both ends included. With defaults a
    /// side wall spans 37 cells, which is 592 units. Stride 10.4 gives n = ceil(56.9) = 57, so 58
    /// rocks.
    /// </summary>
    private void AddPerimeterLine(List<Vector3> verts, List<Color> cols, List<int> tris, Vector3 start, Vector3 end, System.Random rng)
    {
        float length = Vector3.Distance(start, end);
        float stride = cellSize * 0.65f;
        // The floor of 4 on the stride and the minimum of 2 segments keep small cells or short
        // lines from giving extreme rock counts.
        int n = Mathf.Max(2, Mathf.CeilToInt(length / Mathf.Max(4f, stride)));
        for (int i = 0; i <= n; i++)
        {
            float t = (float)i / n;
            Vector3 p = Vector3.Lerp(start, end, t);
            p.x += (float)(rng.NextDouble() - 0.5) * stride * 0.3f;
            p.z += (float)(rng.NextDouble() - 0.5) * stride * 0.3f;
            p.y = waterLevel - 0.8f;
            float radius = cellSize * Mathf.Lerp(0.48f, 0.66f, (float)rng.NextDouble());
            float height = Mathf.Lerp(maxRockHeight * 0.85f, maxRockHeight * 1.45f, (float)rng.NextDouble());
            float yaw = (float)rng.NextDouble() * Mathf.PI * 2f;
            AddJaggedRock(verts, cols, tris, p, radius, height, yaw, rng);
        }
    }

    private void CreateStartGate(Vector3 pos)
    {
        // Cross(up, forward) points to the course's right, so the two buoys stand 0.65 cells to
        // either side of the start, tilted in opposite directions.
        Vector3 perp = Vector3.Cross(Vector3.up, CourseForward).normalized;
        CreateSeaBuoy("StartBuoy_Left", pos - perp * (cellSize * 0.65f), startBuoyColor, 9f);
        CreateSeaBuoy("StartBuoy_Right", pos + perp * (cellSize * 0.65f), startBuoyColor, -7f);
    }

    private void CreateFinishGate(Vector3 pos)
    {
        CreateHarborLandAndDock(pos);

        GameObject trigger = new GameObject("FinishGoalTrigger");
        trigger.transform.SetParent(generatedRoot, false);
        trigger.transform.position = pos;
        // The radius is set after AddComponent, so it replaces the component's default.
        var goal = trigger.AddComponent<FinishGoalTrigger>();
        goal.triggerRadius = finishTriggerRadius;
    }

    /// <summary>
    /// The harbor is rotated so local +Z runs down the course. The shore and ground therefore sit
    /// past the goal, while the dock reaches back toward the water. New structure materials are
    /// created on every call.
    /// </summary>
    private void CreateHarborLandAndDock(Vector3 pos)
    {
        GameObject harbor = new GameObject("FinishHarbor");
        harbor.transform.SetParent(generatedRoot, false);
        harbor.transform.position = pos;
        harbor.transform.rotation = Quaternion.LookRotation(CourseForward, Vector3.up);

        Material structureMat = GetStructureMaterial(new Color(0.24f, 0.17f, 0.12f), 0.12f);
        Material groundMat = GetStructureMaterial(new Color(0.14f, 0.17f, 0.13f), 0.08f);
        Material stoneMat = GetRockMaterial();

        GameObject shore = GameObject.CreatePrimitive(PrimitiveType.Cube);
        shore.name = "HarborShoreline";
        shore.transform.SetParent(harbor.transform, false);
        shore.transform.localPosition = new Vector3(0f, 1.2f, 24f);
        shore.transform.localScale = new Vector3(cellSize * 3.4f, 4.2f, 32f);
        shore.GetComponent<Renderer>().sharedMaterial = stoneMat;

        GameObject ground = GameObject.CreatePrimitive(PrimitiveType.Cube);
        ground.name = "HarborGround";
        ground.transform.SetParent(harbor.transform, false);
        ground.transform.localPosition = new Vector3(0f, 3.35f, 25f);
        ground.transform.localScale = new Vector3(cellSize * 3.2f, 0.6f, 28f);
        ground.GetComponent<Renderer>().sharedMaterial = groundMat;

        GameObject shed = GameObject.CreatePrimitive(PrimitiveType.Cube);
        shed.name = "HarborShed";
        shed.transform.SetParent(harbor.transform, false);
        shed.transform.localPosition = new Vector3(-4.5f, 5.1f, 17f);
        shed.transform.localScale = new Vector3(5.5f, 3.2f, 6.5f);
        shed.GetComponent<Renderer>().sharedMaterial = structureMat;

        GameObject deck = GameObject.CreatePrimitive(PrimitiveType.Cube);
        deck.name = "DockDeck";
        deck.transform.SetParent(harbor.transform, false);
        deck.transform.localPosition = new Vector3(0f, 1.6f, 5.5f);
        deck.transform.localScale = new Vector3(5.2f, 0.45f, 18f);
        deck.GetComponent<Renderer>().sharedMaterial = structureMat;

        // z takes -2, 3 and 8 and x takes -1 and 1, giving six pilings under the dock.
        for (int z = -2; z <= 12; z += 5)
        {
            for (int x = -1; x <= 1; x += 2)
            {
                GameObject piling = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                piling.name = "DockPiling";
                piling.transform.SetParent(harbor.transform, false);
                piling.transform.localPosition = new Vector3(x * 2.2f, 0.3f, z);
                piling.transform.localScale = new Vector3(0.45f, 1.8f, 0.45f);
                piling.GetComponent<Renderer>().sharedMaterial = structureMat;
            }
        }

        // One lantern post stands on each side of the dock's seaward end, each topped with a
        // glowing orb.
        for (int x = -1; x <= 1; x += 2)
        {
            GameObject post = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            post.name = "DockLanternPost";
            post.transform.SetParent(harbor.transform, false);
            post.transform.localPosition = new Vector3(x * 2.1f, 3.8f, -2.5f);
            post.transform.localScale = new Vector3(0.32f, 2f, 0.32f);
            post.GetComponent<Renderer>().sharedMaterial = structureMat;

            CreateLanternOrb(harbor.transform, new Vector3(x * 2.1f, 5.8f, -2.5f), 0.58f, finishBeaconColor, 24f, 26f);
        }
    }

    private void CreateSeaBuoy(string name, Vector3 pos, Color glowColor, float tiltDeg)
    {
        GameObject buoy = new GameObject(name);
        buoy.transform.SetParent(generatedRoot, false);
        buoy.transform.position = pos;
        // Tilting about X by half the Z tilt gives each buoy a slight lean along the course as
        // well as sideways.
        buoy.transform.rotation = Quaternion.Euler(tiltDeg * 0.5f, 0f, tiltDeg);

        Material ironMat = GetStructureMaterial(new Color(0.18f, 0.21f, 0.24f), 0.25f);

        GameObject buoyFloat = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        buoyFloat.name = "BuoyFloat";
        buoyFloat.transform.SetParent(buoy.transform, false);
        buoyFloat.transform.localPosition = new Vector3(0f, 0.1f, 0f);
        buoyFloat.transform.localScale = new Vector3(1.8f, 0.55f, 1.8f);
        buoyFloat.GetComponent<Renderer>().sharedMaterial = ironMat;

        GameObject mast = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        mast.name = "BuoyMast";
        mast.transform.SetParent(buoy.transform, false);
        mast.transform.localPosition = new Vector3(0f, 1.8f, 0f);
        mast.transform.localScale = new Vector3(0.32f, 1.4f, 0.32f);
        mast.GetComponent<Renderer>().sharedMaterial = ironMat;

        CreateLanternOrb(buoy.transform, new Vector3(0f, 3.3f, 0f), 0.42f, glowColor, 8f, 8f);
    }

    /// <summary>
    /// The collider is removed so the orb cannot block anything. Destroy is deferred and allowed
    /// only in play mode, so edit mode needs DestroyImmediate. If neither unlit shader is found,
    /// the orb keeps its primitive's default material.
    /// </summary>
    private static void CreateLanternOrb(Transform parent, Vector3 localPos, float size, Color glowColor, float lightRange, float intensity)
    {
        GameObject orb = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        orb.name = "BeaconOrb";
        orb.transform.SetParent(parent, false);
        orb.transform.localPosition = localPos;
        orb.transform.localScale = Vector3.one * size;
        if (Application.isPlaying)
            Destroy(orb.GetComponent<Collider>());
        else
            DestroyImmediate(orb.GetComponent<Collider>());

        Shader shader = Shader.Find("Universal Render Pipeline/Unlit");
        if (shader == null) shader = Shader.Find("Unlit/Color");
        if (shader != null)
        {
            Material glowMat = new Material(shader) { name = "HarborLanternOrbMat" };
            // URP shaders use _BaseColor and built-in ones use _Color; setting whichever exists
            // covers both pipelines.
            if (glowMat.HasProperty("_BaseColor"))
                glowMat.SetColor("_BaseColor", glowColor);
            if (glowMat.HasProperty("_Color"))
                glowMat.SetColor("_Color", glowColor);
            orb.GetComponent<Renderer>().sharedMaterial = glowMat;
        }

        GameObject lightGo = new GameObject("BeaconLight");
        lightGo.transform.SetParent(orb.transform, false);
        Light pointLight = lightGo.AddComponent<Light>();
        pointLight.type = LightType.Point;
        pointLight.color = glowColor;
        pointLight.range = lightRange;
        pointLight.intensity = intensity;
    }

    /// <summary>
    /// Falls back to Standard when the URP Lit shader is not found. Returns a new material on every
    /// call, coloured through whichever colour properties the shader has.
    /// </summary>
    private Material GetStructureMaterial(Color color, float smoothness)
    {
        Shader shader = Shader.Find("Universal Render Pipeline/Lit");
        if (shader == null) shader = Shader.Find("Standard");
        Material mat = new Material(shader) { name = "HarborStructureMat" };
        if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", color);
        if (mat.HasProperty("_Color")) mat.SetColor("_Color", color);
        if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", smoothness);
        return mat;
    }

    /// <summary>
    /// Returns the assigned material when there is one; otherwise builds a new runtime material on
    /// each call.
    /// </summary>
    public Material GetRockMaterial()
    {
        if (rockMaterial != null)
            return rockMaterial;
        Shader shader = Shader.Find("Universal Render Pipeline/Lit");
        if (shader == null) shader = Shader.Find("Standard");
        Material mat = new Material(shader) { name = "CourseRockRuntimeMat" };
        if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", new Color(0.2f, 0.21f, 0.24f));
        if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", 0.14f);
        return mat;
    }

    /// <summary>
    /// Centres the grid on this object's X and Z, while Y is always waterLevel. With 16 lanes, 34
    /// steps and cellSize 16, lane 0 is offset (0 - 7.5) * 16 = -120 and step 0 is (0 - 16.5) * 16
    /// = -264. Indices outside the grid extrapolate, which the perimeter walls use.
    /// </summary>
    private Vector3 CellPosition(int step, int lane)
    {
        Vector3 origin = transform.position;
        float laneOffset = (lane - (lanesAcross - 1) * 0.5f) * cellSize;
        float stepOffset = (step - (stepsAlongCourse - 1) * 0.5f) * cellSize;

        if (axis == CourseAxis.RightToLeftNegX)
            return new Vector3(origin.x - stepOffset, waterLevel, origin.z + laneOffset);

        return new Vector3(origin.x + laneOffset, waterLevel, origin.z + stepOffset);
    }

    /// <summary>
    /// Builds a seven-sided rock: a jittered ring at 2.5 below the center, a narrower ring at 55%
    /// to 85% of the height and a shifted apex. Each side adds three triangles, 21 triangles and 63
    /// vertices in all, with no bottom cap. Colours grade from dark at the base to light at the
    /// apex. It draws 30 random numbers per rock.
    /// </summary>
    public static void AddJaggedRock(List<Vector3> verts, List<Color> cols, List<int> tris,
        Vector3 center, float radius, float height, float yaw, System.Random rng)
    {
        const int sides = 7;
        Vector3[] bottom = new Vector3[sides];
        Vector3[] top = new Vector3[sides];
        for (int i = 0; i < sides; i++)
        {
            float angle = yaw + i / (float)sides * Mathf.PI * 2f + (float)(rng.NextDouble() - 0.5) * 0.22f;
            float bottomR = radius * Mathf.Lerp(0.75f, 1.15f, (float)rng.NextDouble());
            float topR = bottomR * Mathf.Lerp(0.45f, 0.72f, (float)rng.NextDouble());
            float topH = height * Mathf.Lerp(0.55f, 0.85f, (float)rng.NextDouble());
            bottom[i] = center + new Vector3(Mathf.Cos(angle) * bottomR, -2.5f, Mathf.Sin(angle) * bottomR);
            top[i] = center + new Vector3(Mathf.Cos(angle) * topR, topH, Mathf.Sin(angle) * topR);
        }

        Vector3 apex = center + new Vector3((float)(rng.NextDouble() - 0.5) * radius * 0.35f, height, (float)(rng.NextDouble() - 0.5) * radius * 0.35f);
        Color low = new Color(0.18f, 0.19f, 0.22f);
        Color mid = new Color(0.28f, 0.3f, 0.34f);
        Color high = new Color(0.38f, 0.4f, 0.44f);

        for (int i = 0; i < sides; i++)
        {
            // j wraps to 0 after the last side, closing the ring.
            int j = (i + 1) % sides;
            AddTri(verts, cols, tris, bottom[i], top[i], top[j], low, mid, mid);
            AddTri(verts, cols, tris, bottom[i], top[j], bottom[j], low, mid, low);
            AddTri(verts, cols, tris, top[i], apex, top[j], mid, high, mid);
        }
    }

    /// <summary>
    /// Appends three new vertices per triangle instead of reusing existing ones, so every triangle
    /// has its own vertices and colours.
    /// </summary>
    private static void AddTri(List<Vector3> verts, List<Color> cols, List<int> tris,
        Vector3 a, Vector3 b, Vector3 c, Color ca, Color cb, Color cc)
    {
        int start = verts.Count;
        verts.Add(a);
        verts.Add(b);
        verts.Add(c);
        cols.Add(ca);
        cols.Add(cb);
        cols.Add(cc);
        tris.Add(start);
        tris.Add(start + 1);
        tris.Add(start + 2);
    }

    /// <summary>
    /// Removes the tracked root and also any child still named like the root, which catches a map
    /// left behind when the reference was lost.
    /// </summary>
    [ContextMenu("Clear Generated Map")]
    public void ClearGenerated()
    {
        if (generatedRoot != null)
        {
            if (Application.isPlaying)
                Destroy(generatedRoot.gameObject);
            else
                DestroyImmediate(generatedRoot.gameObject);
            generatedRoot = null;
        }

        Transform child = transform.Find("Generated Sea Map");
        if (child != null)
        {
            if (Application.isPlaying)
                Destroy(child.gameObject);
            else
                DestroyImmediate(child.gameObject);
        }
    }

    /// <summary>
    /// Draws one flat wire cell per grid cell while the object is selected, only when showGrid is
    /// on.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (!showGrid)
            return;

        Gizmos.color = new Color(0.2f, 0.7f, 0.9f, 0.35f);
        for (int step = 0; step < stepsAlongCourse; step++)
        {
            for (int lane = 0; lane < lanesAcross; lane++)
            {
                Gizmos.DrawWireCube(CellPosition(step, lane), new Vector3(cellSize, 0.2f, cellSize));
            }
        }
    }
}

/// <summary>
/// Trigger zone for the course finish.
/// </summary>
public class FinishGoalTrigger : MonoBehaviour
{
    /// <summary>
    /// Compared against horizontal distance only, so the boat's height plays no part.
    /// </summary>
    public float triggerRadius = 16f;
    /// <summary>
    /// Cached after the first successful lookup and searched for again each frame while still
    /// missing.
    /// </summary>
    private BoatMovement boat;

    private void Update()
    {
        GameManager gm = GameManager.Instance;
        if (gm != null)
        {
            // No finish check runs once the run is won or while in free play; without a
            // GameManager the check still runs.
            if (gm.IsVictory || gm.IsFreePlayMode) return;
        }

        if (boat == null)
            boat = FindFirstObjectByType<BoatMovement>();
        if (boat == null)
            return;

        Vector3 toBoat = boat.transform.position - transform.position;
        toBoat.y = 0f;
        // Comparing squared lengths avoids a square root; a radius of 16 means the boat is inside
        // when its squared distance is 256 or less.
        bool inside = toBoat.sqrMagnitude <= triggerRadius * triggerRadius;
        if (inside)
            gm?.CompleteRun();
    }
}
