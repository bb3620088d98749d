/*
 * Stores per-object element settings as Inspector-editable public fields, with no behavior of its
 * own.
 */
using UnityEngine;

public class CreateElement : MonoBehaviour
{
	public string elementName;
	public Color color;
	public bool childAutoColor;
	public bool childOverrideSound;
	public bool showNewBannerUntilUsed;
	public int lockDays;
}
