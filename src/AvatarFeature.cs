using UnityEngine;

/// <summary>
/// A feature of the avatar (hair, eyes...) and the skeleton slots it covers.
/// </summary>
public class AvatarFeature : ScriptableObject
{
    public string[] slotNames;
}
