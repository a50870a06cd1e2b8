// Stand-in for the Unity engine: ParticleSystem, its modules, curves and enums, and ParticleSystemRenderer (values and play state only; no particles move). Written from how the game's scripts call it.
namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1
    }

    public enum ParticleSystemShapeType
    {
        Cone = 4,
        Box = 5
    }

    public enum ParticleSystemRenderMode
    {
        Billboard = 0,
        Stretch = 1,
        HorizontalBillboard = 2
    }

    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoConstants = 3
    }

    public enum ParticleSystemGradientMode
    {
        Color = 0,
        Gradient = 1
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        private enum PlayState
        {
            NotStarted,
            Playing
        }

        /// <summary>
        /// state never goes back to NotStarted or on to a stopped state, so after Play isPlaying
        /// stays true for good, unlike Unity, where a non-looping system stops once it has finished
        /// and deactivating its object stops it.
        /// </summary>
        private PlayState state = PlayState.NotStarted;
        // The modules are handles: each wraps one of these, so a copy of a module writes through.
        private readonly MainValues mainValues = new MainValues();
        private readonly EmissionValues emissionValues = new EmissionValues();
        private readonly ShapeValues shapeValues = new ShapeValues();
        private readonly SizeValues sizeValues = new SizeValues();
        private readonly ColorValues colorValues = new ColorValues();
        private readonly VelocityValues velocityValues = new VelocityValues();

        public MainModule main => new MainModule(mainValues);
        public EmissionModule emission => new EmissionModule(emissionValues);
        public ShapeModule shape => new ShapeModule(shapeValues);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(sizeValues);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(colorValues);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(velocityValues);

        /// <summary>Before any Play, a system with playOnAwake plays while its object is active.</summary>
        public bool isPlaying => state == PlayState.Playing
            || (state == PlayState.NotStarted && mainValues.playOnAwake && gameObject.activeInHierarchy);

        public void Play(bool withChildren = true)
        {
            // Every system found, inactive ones included, is set to Playing, and isPlaying then
            // reports true even while its object is inactive; in Unity a system on an inactive
            // object does not play.
            foreach (ParticleSystem ps in Systems(withChildren)) ps.state = PlayState.Playing;
        }

        private ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        internal sealed class MainValues
        {
            public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startSize = 1f;
            public MinMaxCurve startRotation = 0f;
            public MinMaxGradient startColor = Color.white;
            public MinMaxCurve gravityModifier = 0f;
            public int maxParticles = 1000;
            public bool loop = true;
            public bool prewarm;
            public bool playOnAwake = true;
        }

        public struct MainModule
        {
            private readonly MainValues v;

            internal MainModule(MainValues values)
            {
                v = values;
            }

            public ParticleSystemSimulationSpace simulationSpace { get => v.simulationSpace; set => v.simulationSpace = value; }
            public MinMaxCurve startLifetime { get => v.startLifetime; set => v.startLifetime = value; }
            public MinMaxCurve startSpeed { get => v.startSpeed; set => v.startSpeed = value; }
            public MinMaxCurve startSize { get => v.startSize; set => v.startSize = value; }
            public MinMaxCurve startRotation { get => v.startRotation; set => v.startRotation = value; }
            public MinMaxGradient startColor { get => v.startColor; set => v.startColor = value; }
            public MinMaxCurve gravityModifier { get => v.gravityModifier; set => v.gravityModifier = value; }
            public int maxParticles { get => v.maxParticles; set => v.maxParticles = value; }
            public bool loop { get => v.loop; set => v.loop = value; }
            public bool prewarm { get => v.prewarm; set => v.prewarm = value; }
            public bool playOnAwake { get => v.playOnAwake; set => v.playOnAwake = value; }
        }

        internal sealed class EmissionValues
        {
            public bool enabled = true;
            public MinMaxCurve rateOverTime = 10f;
        }

        public struct EmissionModule
        {
            private readonly EmissionValues v;

            internal EmissionModule(EmissionValues values)
            {
                v = values;
            }

            public bool enabled { get => v.enabled; set => v.enabled = value; }
            public MinMaxCurve rateOverTime { get => v.rateOverTime; set => v.rateOverTime = value; }
        }

        internal sealed class ShapeValues
        {
            public bool enabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float angle = 25f;
            public float radius = 1f;
            public Vector3 scale = Vector3.one;
        }

        public struct ShapeModule
        {
            private readonly ShapeValues v;

            internal ShapeModule(ShapeValues values)
            {
                v = values;
            }

            public bool enabled { get => v.enabled; set => v.enabled = value; }
            public ParticleSystemShapeType shapeType { get => v.shapeType; set => v.shapeType = value; }
            public float angle { get => v.angle; set => v.angle = value; }
            public float radius { get => v.radius; set => v.radius = value; }
            public Vector3 scale { get => v.scale; set => v.scale = value; }
        }

        internal sealed class SizeValues
        {
            public bool enabled;
            public MinMaxCurve size = 1f;
        }

        public struct SizeOverLifetimeModule
        {
            private readonly SizeValues v;

            internal SizeOverLifetimeModule(SizeValues values)
            {
                v = values;
            }

            public bool enabled { get => v.enabled; set => v.enabled = value; }
            public MinMaxCurve size { get => v.size; set => v.size = value; }
        }

        internal sealed class ColorValues
        {
            public bool enabled;
            public MinMaxGradient color = Color.white;
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ColorValues v;

            internal ColorOverLifetimeModule(ColorValues values)
            {
                v = values;
            }

            public bool enabled { get => v.enabled; set => v.enabled = value; }
            public MinMaxGradient color { get => v.color; set => v.color = value; }
        }

        internal sealed class VelocityValues
        {
            public bool enabled;
            public ParticleSystemSimulationSpace space = ParticleSystemSimulationSpace.Local;
            public MinMaxCurve x = 0f;
            public MinMaxCurve y = 0f;
            public MinMaxCurve z = 0f;
        }

        public struct VelocityOverLifetimeModule
        {
            private readonly VelocityValues v;

            internal VelocityOverLifetimeModule(VelocityValues values)
            {
                v = values;
            }

            public bool enabled { get => v.enabled; set => v.enabled = value; }
            public ParticleSystemSimulationSpace space { get => v.space; set => v.space = value; }
            public MinMaxCurve x { get => v.x; set => v.x = value; }
            public MinMaxCurve y { get => v.y; set => v.y = value; }
            public MinMaxCurve z { get => v.z; set => v.z = value; }
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin;
            public float constantMax;
            public float curveMultiplier;
            public AnimationCurve curve;

            public MinMaxCurve(float constant)
            {
                mode = ParticleSystemCurveMode.Constant;
                constantMin = 0f;
                constantMax = constant;
                curveMultiplier = 0f;
                curve = null;
            }

            public MinMaxCurve(float min, float max)
            {
                mode = ParticleSystemCurveMode.TwoConstants;
                constantMin = min;
                constantMax = max;
                curveMultiplier = 0f;
                curve = null;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                mode = ParticleSystemCurveMode.Curve;
                constantMin = 0f;
                constantMax = 0f;
                curveMultiplier = multiplier;
                this.curve = curve;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color colorMin;
            public Color colorMax;
            public Gradient gradient;

            public MinMaxGradient(Color color)
            {
                mode = ParticleSystemGradientMode.Color;
                colorMin = default;
                colorMax = color;
                gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                mode = ParticleSystemGradientMode.Gradient;
                colorMin = default;
                colorMax = default;
                this.gradient = gradient;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
        public float cameraVelocityScale { get; set; }
    }
}
