/*
 * Drives a Spine skeleton drawn either as a UI SkeletonGraphic or as a SkeletonAnimation found on
 * this object or its children. Each member uses the SkeletonGraphic when one exists and falls back
 * to the SkeletonAnimation. Play records the track index it is given, and timeScale,
 * currentAnimationName and currentAnimationTime then read the current entry on that track, so they
 * need Play to have set an animation first. SpineAnimationSegment is a serializable step holding
 * an animation name, a hold value and a repeat count.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace TelneRen.Spine
{
   public class SpineAnimationPlayer : MonoBehaviour
    {
        SkeletonAnimation skeletonAnimation;
        SkeletonGraphic skeletonGraphic;
        /// <summary>
        /// Starts at 0 and is replaced by each Play call; the accessors read only this track.
        /// </summary>
        int trackIndex;

        /// <summary>
        /// Reads or writes the speed of the track's current entry only, not of the whole
        /// AnimationState.
        /// </summary>
        public float timeScale
        {
            get
            {
                if (skeletonGraphic != null)
                {
                    return skeletonGraphic.AnimationState.GetCurrent(trackIndex).TimeScale;
                }
                else
                {
                    return skeletonAnimation.AnimationState.GetCurrent(trackIndex).TimeScale;
                }
            }
            set
            {
                if (skeletonGraphic != null)
                {
                    skeletonGraphic.AnimationState.GetCurrent(trackIndex).TimeScale = value;
                }
                else
                {
                    skeletonAnimation.AnimationState.GetCurrent(trackIndex).TimeScale = value;
                }
            }
        }

        void Awake()
        {
            skeletonGraphic = GetComponentInChildren<SkeletonGraphic>();
            skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
        }

        public string currentAnimationName
        {
            // Uses the current TrackEntry's ToString as the name.
            get { return (skeletonGraphic != null ? skeletonGraphic.AnimationState : skeletonAnimation.AnimationState).GetCurrent(trackIndex).ToString(); }
        }

        public float currentAnimationTime
        {
            get { return (skeletonGraphic != null ? skeletonGraphic.AnimationState : skeletonAnimation.AnimationState).GetCurrent(trackIndex).TrackTime; }
        }

        public float GetAninmationDuration(string animationName)
        {
            if (skeletonGraphic != null)
            {
                // Duration comes from the asset's skeleton data and not from a playing entry, so
                // any animation name can be queried whether or not it is playing.
                return skeletonGraphic.SkeletonDataAsset.GetSkeletonData(true).FindAnimation(animationName).Duration;
            }
            else
            {
                return skeletonAnimation.SkeletonDataAsset.GetSkeletonData(true).FindAnimation(animationName).Duration;
            }
        }

        public void Play(int tranckIndex, string animationName, float timeScale = 1f, bool loop = false)
        {

            Debug.Log($"{this.transform.name}-{animationName}");
            this.trackIndex = tranckIndex;
            if (skeletonGraphic != null) 
            {
                TrackEntry entry = skeletonGraphic.AnimationState.SetAnimation(tranckIndex, animationName, loop);
                // SetAnimation replaces whatever was on the track, and the speed is set on the
                // entry it returns.
                entry.TimeScale = timeScale;
            }
            else
            {
                TrackEntry entry = skeletonAnimation.AnimationState.SetAnimation(tranckIndex, animationName, loop);
                entry.TimeScale = timeScale;
            }
        }
    }

    [System.Serializable]
    public class SpineAnimationSegment
    {
        [SpineAnimation()]
        public string animation;
        public float hold;
        public int repeat = 1;

        public SpineAnimationSegment() { repeat = 1; }
    }
}
