using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Hover help for one free-play setting: the storm start menu shows its tooltip with this
/// setting's title and body while the pointer is over the setting's control.
/// </summary>
public class StormSettingTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("Tooltip")]
    public string title;
    public string body;

    public void OnPointerEnter(PointerEventData eventData)
    {
        StormStartMenuUI.Instance.ShowTooltip(title, body);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        StormStartMenuUI.Instance.HideTooltip();
    }
}
