/*
 * Makes the object breathe by scaling it in a slow sine pulse around its starting scale,
 * stretching height and, by 40 percent as much, depth.
 */
using UnityEngine;

public sealed class SleepingBreathing : MonoBehaviour
{
    [SerializeField] private float breathSpeed = 1.4f;
    [SerializeField] private float scaleAmplitude = 0.025f;

    private Vector3 baseScale;
    private float phaseOffset;

    private void Awake()
    {
        baseScale = transform.localScale;
        phaseOffset = Random.Range(0f, Mathf.PI * 2f);
    }

    private void Update()
    {
        // The pulse runs 0..1, so with the default 0.025 amplitude the height peaks at 1.025 times
        // base. The random phase keeps separate instances out of step.
        float pulse = (Mathf.Sin(Time.time * breathSpeed + phaseOffset) * 0.5f) + 0.5f;
        float yStretch = 1f + (pulse * scaleAmplitude);
        float zBulge = 1f + (pulse * (scaleAmplitude * 0.4f));
        transform.localScale = new Vector3(baseScale.x, baseScale.y * yStretch, baseScale.z * zBulge);
    }
}
