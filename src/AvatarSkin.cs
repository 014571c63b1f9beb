using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The avatar's look: for each feature, the skin variation and the colour it takes.
/// </summary>
public class AvatarSkin : ScriptableObject
{
    [Serializable]
    public class FeatureData
    {
        public AvatarFeature feature;
        public int vartiationIndex;
        public Color color = Color.white;
    }

    /// <summary>
    /// The stored form of featureData: the variations and colours in the same order.
    /// </summary>
    [Serializable]
    private class SerializedFeatures
    {
        public List<FeatureData> featureData;
    }

    public List<FeatureData> featureData = new List<FeatureData>();

    /// <summary>
    /// Sets each feature's variation and colour from the stored JSON; nothing stored leaves them
    /// as they are.
    /// </summary>
    public void SetSerializedFeatures(string serializedFeatures)
    {
        if (string.IsNullOrEmpty(serializedFeatures))
        {
            return;
        }

        List<FeatureData> stored = JsonUtility.FromJson<SerializedFeatures>(serializedFeatures).featureData;

        for (int i = 0; i < stored.Count && i < featureData.Count; i++)
        {
            featureData[i].vartiationIndex = stored[i].vartiationIndex;
            featureData[i].color = stored[i].color;
        }
    }
}
