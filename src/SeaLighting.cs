/*
 * Drives a Unity scene's sun light, flat ambient color, reflection intensity, camera clear color
 * and a global ocean-darkness shader value from a six-field lighting preset. OnEnable saves the
 * scene's existing values, seeds the current preset from them, and may then snap to a chosen start
 * preset. TransitionTo stores copied from and target presets, and Update eases between them each
 * frame through Apply until the target is reached. The blend methods cancel any transition and
 * apply a direct mix, and OnDisable puts the saved values back.
 */
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Lightweight switch/blend between day, night, and dark night sea settings.
/// Transition to a preset over time, or set a blend directly from buttons/gates.
/// </summary>
[System.Serializable]
public class SeaLightingPreset
{
 [Min(0)] public float sunIntensity;
 public Color sunColor;
 public Color ambientColor;
 public Color skyColor;
 [Range(0,1)] public float reflectionIntensity;
 [Range(0,1)] public float oceanDarkness;

 public SeaLightingPreset(float sun, Color sunColor, Color ambient, Color sky, float reflection, float ocean)
 { sunIntensity=sun; this.sunColor=sunColor; ambientColor=ambient; skyColor=sky; reflectionIntensity=reflection; oceanDarkness=ocean; }

 /// <summary>
 /// Mathf.Lerp and Color.Lerp clamp t to 0..1, so an out-of-range t yields a or b. With t at 0 this
 /// returns a field-for-field copy of a, which the controller uses to duplicate presets.
 /// </summary>
 public static SeaLightingPreset Lerp(SeaLightingPreset a, SeaLightingPreset b, float t)
 => new SeaLightingPreset(Mathf.Lerp(a.sunIntensity,b.sunIntensity,t), Color.Lerp(a.sunColor,b.sunColor,t), Color.Lerp(a.ambientColor,b.ambientColor,t), Color.Lerp(a.skyColor,b.skyColor,t), Mathf.Lerp(a.reflectionIntensity,b.reflectionIntensity,t), Mathf.Lerp(a.oceanDarkness,b.oceanDarkness,t));
}

public class SeaLighting : MonoBehaviour
{
 public Light sun; [Tooltip("Camera whose sky is replaced with a solid color while this controller is active.")] public Camera sceneCamera;
 [Min(0)] public float transitionSeconds=10f;
 public SeaLightingPreset day = new SeaLightingPreset(1.0f, new Color(1f,.94f,.82f), new Color(.48f,.53f,.58f), new Color(.45f,.65f,.80f), 1f, 0f);
 public SeaLightingPreset night = new SeaLightingPreset(.08f, new Color(.45f,.55f,.85f), new Color(.035f,.045f,.070f), new Color(.012f,.02f,.04f), .10f, .82f);
 public SeaLightingPreset darkNight = new SeaLightingPreset(0f, new Color(.45f,.55f,.85f), Color.black, Color.black, 0f, 1f);
 public enum StartingPreset { KeepScene, Day, Night, DarkNight }
 public StartingPreset startWith = StartingPreset.KeepScene;
 /// <summary>
 /// from and target are set only while a transition runs, and a null target makes Update do
 /// nothing.
 /// </summary>
 SeaLightingPreset current, from, target; float elapsed=0f, duration=0f;
 AmbientMode oldAmbientMode; Color oldAmbientColor, oldBackground, oldSunColor;
 float oldAmbientIntensity, oldReflectionIntensity, oldSunIntensity, oldOceanDarkness;
 CameraClearFlags oldClearFlags; bool initialized;
 static readonly int OceanDarknessId = Shader.PropertyToID("_OceanSceneDarkness");

 void OnEnable()
 {
  // Empty references fall back to the render settings' sun and the main camera. If either is still
  // missing, its part of Apply and OnDisable is skipped.
  if(!sun) sun=RenderSettings.sun; if(!sceneCamera) sceneCamera=Camera.main;
  oldAmbientMode=RenderSettings.ambientMode; oldAmbientColor=RenderSettings.ambientLight;
  oldAmbientIntensity=RenderSettings.ambientIntensity; oldReflectionIntensity=RenderSettings.reflectionIntensity;
  oldOceanDarkness = Shader.GetGlobalFloat(OceanDarknessId);
  if(sun){ oldSunIntensity=sun.intensity; oldSunColor=sun.color; }

  if(sceneCamera){ oldClearFlags=sceneCamera.clearFlags; oldBackground=sceneCamera.backgroundColor; }
  // Seeding current from the live scene makes the first transition start from what is on screen
  // rather than from a preset.
  current=new SeaLightingPreset(sun?sun.intensity:0f,sun?sun.color:Color.white,RenderSettings.ambientLight,sceneCamera?sceneCamera.backgroundColor:Color.black,RenderSettings.reflectionIntensity,oldOceanDarkness);
  initialized=true;
  if(startWith==StartingPreset.Day) SetImmediately(day);
  else if(startWith==StartingPreset.Night) SetImmediately(night);
  else if(startWith==StartingPreset.DarkNight) SetImmediately(darkNight);
 }

 void Update()
 {
  if(target==null) return;
  elapsed+=Time.deltaTime;
  // A zero duration completes in one step. With 10 seconds and 2.5 elapsed, t is 0.25, and
  // SmoothStep eases it to about 0.156.
  float t=duration<=0f?1f:Mathf.Clamp01(elapsed/duration);
  current=SeaLightingPreset.Lerp(from,target,Mathf.SmoothStep(0f,1f,t));
  Apply(current);
  if(t>=1f) target=null;
 }

 [ContextMenu("Lighting/Day")] public void SetDay()=>TransitionTo(day,transitionSeconds);
 [ContextMenu("Lighting/Night")] public void SetNight()=>TransitionTo(night,transitionSeconds);
 [ContextMenu("Lighting/Dark Night")] public void SetDarkNight()=>TransitionTo(darkNight,transitionSeconds);
 public void TransitionTo(SeaLightingPreset preset,float seconds)
 {
  // Before OnEnable has run, current is null, so transitions are ignored.
  if(!initialized||preset==null) return;
  // Copies keep the running transition fixed even if the preset's fields are edited in the
  // inspector meanwhile.
  from=SeaLightingPreset.Lerp(current,current,0f);
  target=SeaLightingPreset.Lerp(preset,preset,0f);
  elapsed=0f;
  duration=Mathf.Max(0f,seconds);
  // A zero length applies the target at once instead of waiting for the next Update.
  if(duration==0f) SetImmediately(target);
 }
 public void SetDayToNightBlend(float t)
 {
  if(!initialized) return;
  // Clearing target stops a running transition from overwriting this blend on the next frame.
  target=null; current=SeaLightingPreset.Lerp(day,night,Mathf.Clamp01(t)); Apply(current);
 }
 public void SetNightToDarkNightBlend(float t)
 {
  if(!initialized) return;
  target=null; current=SeaLightingPreset.Lerp(night,darkNight,Mathf.Clamp01(t)); Apply(current);
 }

 void SetImmediately(SeaLightingPreset preset){ current=SeaLightingPreset.Lerp(preset,preset,0f); target=null; Apply(current); }
 void Apply(SeaLightingPreset p)
 {
  if(sun){ sun.intensity=p.sunIntensity; sun.color=p.sunColor; }
  // Flat mode makes the scene's ambient lighting the single ambientLight color set on the next
  // line.
  RenderSettings.ambientMode=AmbientMode.Flat; RenderSettings.ambientIntensity=1f;
  RenderSettings.ambientLight=p.ambientColor; RenderSettings.reflectionIntensity=p.reflectionIntensity;
  if(sceneCamera){ sceneCamera.clearFlags=CameraClearFlags.SolidColor; sceneCamera.backgroundColor=p.skyColor; }
  Shader.SetGlobalFloat(OceanDarknessId,p.oceanDarkness);
 }
 void OnDisable()
 {
  // Restores the values saved in OnEnable, so disabling returns the scene to its earlier lighting.
  // The next OnEnable saves the values afresh.
  if(!initialized) return;
  if(sun){ sun.intensity=oldSunIntensity; sun.color=oldSunColor; }
  RenderSettings.ambientMode=oldAmbientMode; RenderSettings.ambientLight=oldAmbientColor;
  RenderSettings.ambientIntensity=oldAmbientIntensity; RenderSettings.reflectionIntensity=oldReflectionIntensity;
  if(sceneCamera){ sceneCamera.clearFlags=oldClearFlags; sceneCamera.backgroundColor=oldBackground; }
  Shader.SetGlobalFloat(OceanDarknessId,oldOceanDarkness);
  target=null; initialized=false;
 }
}
