/*
 * Tracks GameObjects registered as targets, picks the nearest active one each frame, and on Attack
 * aims a rotation holder at it and stretches a tongue's x-scale out and back. Targets arrive
 * through AddTarget and RemoveTarget, which the trigger component calls. Update first counts down
 * the attack cooldown, then refreshes the nearest target. Attack does nothing until the cooldown
 * reaches zero. targetList is created in Start, so AddTarget and RemoveTarget need Start to have
 * run first.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace Gallanix.PlatformSystem
{
    public class TongueWeapon : TelneRen.Utils.OptimizedGameObject
    {
        public float attackRate;
        public float maxDistance;
        public AudioClip attackClip;
        
        public GameObject weaponRotationHolder;
        public GameObject tongue;

        /// <summary>
        /// Candidate targets. Entries can become null or inactive while still listed; UpdateTargets
        /// prunes them.
        /// </summary>
        private List<GameObject> targetList;
        private GameObject closestTarget;
        
        /// <summary>
        /// float.MaxValue means no target is chosen yet, so any measured distance beats it.
        /// </summary>
        private float closestDistance;
        private float tempDistance;
        
        private float attackRateTimer;

        /// <summary>
        /// UpdateAttackRate clamps the timer to exactly 0, so this turns true on the frame the
        /// cooldown ends.
        /// </summary>
        protected bool CanAttack
        {
            get { return attackRateTimer <= 0; }
        }

        void Start()
        {
            targetList = new List<GameObject>();
            
            closestDistance = float.MaxValue;
        
            // An x-scale of 0 keeps the tongue collapsed until an attack stretches it.
            tongue.transform.localScale = new Vector3(0,1,1);
        }

        void Update()
        {
            UpdateAttackRate();
            UpdateTargets();
        }

        private void OnDrawGizmosSelected()
        {
            if (closestTarget != null)
            {
                // Draws a ray of length 10 toward the current target.
                Debug.DrawRay(transform.position, (closestTarget.transform.position - transform.position).normalized*10, Color.red);   
            }
        }

        void UpdateAttackRate()
        {
            if (attackRateTimer > 0)
            {
                attackRateTimer -= Time.deltaTime;
                
                if (attackRateTimer <= 0)
                {
                    // Clamping keeps the timer at 0 instead of a small negative remainder.
                    attackRateTimer = 0;
                }
            }
        }

        void UpdateTargets()
        {
            if (targetList.Count > 0)
            {
                // The current target's distance is measured again first, because it or the weapon
                // may have moved. Otherwise a stale small value, say 2 when it is now 8, would
                // stop a target at 5 from taking over.
                if (closestTarget != null)
                {
                    closestDistance = Vector3.Distance(transform.position, closestTarget.transform.position);
                }
                
                // The loop runs backwards so that RemoveAt does not shift an unvisited entry into
                // the index just checked.
                for (int i = targetList.Count - 1; i >= 0; i--)
                {
                    if (targetList[i] == null || !targetList[i].activeInHierarchy)
                    {
                        // Dropping the current target resets the distance, so later entries can
                        // claim it. Entries already passed in this loop are reconsidered next
                        // frame.
                        if (targetList[i] == closestTarget)
                        {
                            closestTarget = null;
                            closestDistance = float.MaxValue;
                        }
                        targetList.RemoveAt(i);
                    }
                    else if(targetList[i] != closestTarget)
                    {
                        tempDistance = Vector3.Distance(transform.position, targetList[i].transform.position);
                            
                        if (tempDistance < closestDistance)
                        {
                            closestDistance = tempDistance;
                            closestTarget = targetList[i];
                        }
                    }
                }
            }   
        }

        void RotateToNearestTarget()
        {
            if (closestTarget != null)
            {
                weaponRotationHolder.transform.LookAt(closestTarget.transform);
            }
            else
            {
                // With no target, the holder returns to a fixed local rotation of (0, 90, 0).
                weaponRotationHolder.transform.localEulerAngles = new Vector3(0, 90, 0);
            }
        }

        public void AddTarget(GameObject newTarget)
        {
            targetList.Add(newTarget);
        }

        public void RemoveTarget(GameObject target)
        {
            if (targetList.Contains(target))
            {
                // Clearing the current target here lets the next UpdateTargets choose a new one
                // from scratch.
                if (target == closestTarget)
                {
                    closestTarget = null;
                    closestDistance = float.MaxValue;
                }
                
                targetList.Remove(target);
            }
        }
        
        public void Attack()
        {
            if (CanAttack)
            {
                RotateToNearestTarget();
                    
                // Stopping any running coroutine on this component makes a new attack restart the
                // extension from zero.
                StopAllCoroutines();
                // The tongue extends over 0.0625 s and retracts over 0.25 s.
                StartCoroutine(AttackCoroutine(0.0625f, 0.25f));
                
                attackRateTimer = attackRate;

                if (CachedAudioSource != null)
                {
                    CachedAudioSource.clip = attackClip;
                    CachedAudioSource.Play();   
                }
            }
        }
        
        private IEnumerator AttackCoroutine(float inDuration,float outDuration)
        {
            float t = 0;
            // x-scale grows linearly from 0 to maxDistance. For example, at t = 0.03125 it is half
            // of maxDistance. t advances after the yield, so the first frame shows 0.
            while (t <= inDuration)
            {
                tongue.transform.localScale = new Vector3((t / inDuration)*maxDistance, 1, 1);

                yield return null;
                    
                t += Time.deltaTime;
            }
                
            t = 0;
            while (t <= outDuration)
            {
                tongue.transform.localScale = new Vector3((1 - (t/outDuration))*maxDistance, 1, 1);

                yield return null;
                    
                t += Time.deltaTime;
            }
            
            // The retract loop exits before t reaches outDuration, so the scale is set to 0
            // explicitly.
            tongue.transform.localScale = new Vector3(0,1,1);
        }
    }
}
