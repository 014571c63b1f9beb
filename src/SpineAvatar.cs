/*
 * Applies an AvatarSkin to a Spine skeleton found in the children. At Start, UpdateSkin swaps in
 * "Skin N" attachments for each feature's slots, then tints those slots. Each SetSlotSkin call
 * builds a new combined skin: the target slot's attachment comes from the named skin, and every
 * other slot's attachments are copied from the skin currently set. Repeated calls therefore build
 * on one another.
 */
using System.Collections.Generic;
using TelneRen.Spine;
using TelneRen.Utils;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SpineAvatar : OptimizedGameObject
{
    public AvatarSkin skin;

    private Skeleton _skeleton;
    /// <summary>
    /// Prefers a SkeletonAnimation over a SkeletonGraphic. The result is cached once found.
    /// </summary>
    public Skeleton skeleton
    {
        get
        {
            if (_skeleton == null)
            {
                SkeletonAnimation skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
                SkeletonGraphic skeletonGraphic = GetComponentInChildren<SkeletonGraphic>();
                if (skeletonAnimation != null)
                {
                    _skeleton = skeletonAnimation.Skeleton;
                }
                else
                {
                    _skeleton = skeletonGraphic.Skeleton;
                }
                
            }
            return _skeleton;
        }
    }
    
    protected SpineAnimationPlayer _cachedSpineAnimationPlayer;
    /// <summary>
    /// Found among the children on first read and then cached; subclasses may override it.
    /// </summary>
    public virtual SpineAnimationPlayer cachedSpineAnimationPlayer
    {
        get
        {
            if (_cachedSpineAnimationPlayer == null)
            {
                _cachedSpineAnimationPlayer = GetComponentInChildren<SpineAnimationPlayer>();
            }
            return _cachedSpineAnimationPlayer;
        }
    }
    
    void Start()
    {
        UpdateSkin();
    }
    
    void Update()
    {
        
    }
    
    /// <summary>
    /// Slot names with no matching slot are skipped.
    /// </summary>
    public void SetFeatureColor(AvatarFeature feature, Color color)
    {
        for (int i = 0; i < feature.slotNames.Length; i++)
        {
            Slot slot = skeleton.FindSlot(feature.slotNames[i]);
            if (slot != null)
            {
                slot.SetColor(color);
            }
        }
    }
    
    /// <summary>
    /// An empty or null skin name does nothing, and empty slot names are skipped.
    /// </summary>
    public void SetFeatureSkin(AvatarFeature feature, string skinName)
    {
        if (!string.IsNullOrEmpty(skinName))
        {
            for (int i = 0; i < feature.slotNames.Length; i++)
            {
                if (!string.IsNullOrEmpty(feature.slotNames[i]))
                {
                    SetSlotSkin(feature.slotNames[i], skinName);    
                }
            }
        }
    }
    
// Obtener el slot por su nombre
    public void SetSlotSkin( string slotName, string skinName)
    {
        Slot oldSlot = skeleton.FindSlot(slotName);
        // An unknown slot name leaves the skin unchanged.
        if (oldSlot == null)
        {
            return;
        }
        
        Skin newSkin = new Skin("Avatar Skin");
        
        // Iterar sobre cada slot del esqueleto
        for (int i = 0; i < skeleton.Slots.Count; i++)
        {
            
            if (i == oldSlot.Data.Index)
            {
                Skin skin = skeleton.Data.FindSkin(skinName);
                // Only the attachment whose name equals the slot's name is taken. If the named
                // skin lacks it, the new skin holds nothing for this slot.
                if (skin != null && skin.Attachments.ContainsKey(new Skin.AttachmentKeyTuple(oldSlot.Data.Index, oldSlot.Data.Name)))
                {
                    Attachment attachment = skin.Attachments[new Skin.AttachmentKeyTuple(oldSlot.Data.Index, oldSlot.Data.Name)];
                    newSkin.AddAttachment(oldSlot.Data.Index, oldSlot.Data.Name, attachment);
                }
            }
            else
            {
                List<Attachment> attachments = new List<Attachment>();
                // Reads the skin currently set, so earlier SetSlotSkin calls carry over into this
                // one; before any skin is set, the default skin is read.
                (skeleton.Skin ?? skeleton.Data.DefaultSkin).FindAttachmentsForSlot(i, attachments);
                Slot actualSlot = skeleton.Slots.Items[i];
                foreach (var attachment in attachments)
                {
                    newSkin.AddAttachment(i, actualSlot.Data.Name, attachment);
                }
            }
        }
        // Establecer el skin modificado en el esqueleto
        skeleton.SetSkin(newSkin);
        // This resets slot attachments and colours to setup pose, so any tint set before it is
        // lost. UpdateSkin's colour loop runs after its skin loop.
        skeleton.SetSlotsToSetupPose();
    }
    
    public void UpdateSkin()
    {
        if (skin != null)
        {
            foreach (var data in skin.featureData)
            {
                // Variation 0 is rewritten to 1 in the skin data itself, so the lowest name used
                // is "Skin 1".
                if (data.vartiationIndex == 0)
                {
                    data.vartiationIndex = 1;
                }
                SetFeatureSkin(data.feature, string.Format("Skin {0}",data.vartiationIndex));
            }
            int count = 0;
            foreach (var data in skin.featureData)
            {
                // The first six features use their own colour; from the seventh on they get the
                // fixed colour (185,131,77 out of 255).
                if (count < 6)
                {
                    SetFeatureColor(data.feature, data.color);     
                }
                else
                {
                    SetFeatureColor(data.feature, new Color( 185.0f/ 255.0f, 131.0f/ 255.0f, 77.0f/ 255.0f));     
                }
                count++;
            }
        }
    }
}
