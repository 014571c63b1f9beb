/*
 * Spawns pooled ingredient bubbles at its own position and launches them in a fan of directions
 * spread evenly over a cone centred on straight up. Both spawn methods take the same steps for
 * each bubble. They pick the fan angle and start the launch burst. They set a drift whose
 * horizontal sign alternates between bubbles. They assign an ingredient, drawn at random or taken
 * in list order.
 */
using Gallanix.LabSystem;
using TelneRen.Pooling;
using TelneRen.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Gallanix.PlatformSystem
{
    public class IngredientBubbleSpawner : MonoBehaviour
    {
        public PooledObject ingredientBubble;

        /// <summary>
        /// Total cone width in degrees, split evenly on either side of 90 degrees (straight up).
        /// </summary>
        [Range(0, 270)]
        public float angleSpread;
        [Range(0, 400)]
        public float initialExplosionForce;

        /// <summary>
        /// Drift speeds given to every bubble; the x value is applied with alternating sign.
        /// </summary>
        [Range(0, 10)]
        public float ingredientGeneralXSpeed;
        [Range(0, 10)]
        public float ingredientGeneralYSpeed;

        private void Awake()
        {
            // Created here so the spawn methods can draw bubbles from it.
            MonoSingleton<PoolManager>.Instance.CreatePoolForPrefab(ingredientBubble);
        }

        #region Editor Methods
        private void OnDrawGizmosSelected()
        {
            //Draw the cone of spawn gizmos
            float maxAngle = 90 + angleSpread / 2;
            float minAngle = 90 - angleSpread / 2;
            // Draws the two cone edges as 6-unit lines from the spawner.
            Debug.DrawLine(transform.position, new Vector3(transform.position.x + (6f*Mathf.Cos(minAngle * Mathf.Deg2Rad)), transform.position.y + (6f*Mathf.Sin(minAngle * Mathf.Deg2Rad)), 0f), Color.white);
            Debug.DrawLine(transform.position, new Vector3(transform.position.x + (6f*Mathf.Cos(maxAngle * Mathf.Deg2Rad)), transform.position.y + (6f*Mathf.Sin(maxAngle * Mathf.Deg2Rad)), 0f), Color.white);
        }
        #endregion

        #region Functions
        /// <summary>
        /// Ingredients are drawn with replacement, so repeats are possible. ingredientPool must be
        /// non-empty when count is positive, because the index is drawn from 0 to Count - 1.
        /// </summary>
        public void SpawnIngredientsRandom(int count, List<IngredientData> ingredientPool)
        {
            int directionModifier = 1;
            for (int i = 0; i < count; i++)
            {
                //Set initial position
                GameObject newIngredientBubble = MonoSingleton<PoolManager>.Instance.Spawn(ingredientBubble).gameObject;
                newIngredientBubble.transform.position = transform.position;

                //Set angle
                float calculatedAngle = 90;
                // A single bubble goes straight up; the division below needs at least two bubbles.
                if (count > 1)
                {
                    // Spread objects evenly
                    float maxAngle = 90 + angleSpread / 2;
                    float minAngle = 90 - angleSpread / 2;
                    // Angles step from the left edge to the right. With a spread of 90 and a count
                    // of 3 they are 135, 90 and 45 degrees.
                    calculatedAngle = maxAngle - ((maxAngle - minAngle) / (count-1)) * i;
                }
                // Calculate point in circle
                float xPos = transform.position.x + Mathf.Cos(calculatedAngle*Mathf.Deg2Rad);
                float yPos = transform.position.y + Mathf.Sin(calculatedAngle * Mathf.Deg2Rad);

                // set direction
                Vector3 direction = (new Vector3(xPos, yPos, 0f) - new Vector3(transform.position.x, transform.position.y, 0));
                direction.Normalize();
                newIngredientBubble.GetComponent<IngredientBubble>().StartSpawnAnimation(direction, initialExplosionForce);

                // set movment speed
                xPos = ingredientGeneralXSpeed*directionModifier;
                yPos = ingredientGeneralYSpeed;
                // Flipping the sign gives drift x values of +X, -X, +X and so on, so neighbouring
                // bubbles drift apart.
                directionModifier *= -1;
                newIngredientBubble.GetComponent<IngredientBubble>().SetMovmementSpeed(new Vector2(xPos, yPos));

                // set ingredient to spawn
                newIngredientBubble.GetComponent<IngredientBubble>().SetIngredientData(ingredientPool[Random.Range(0, ingredientPool.Count)]);
            }
        }

        /// <summary>
        /// Spawns exactly one bubble per list entry, in list order. An empty list spawns none, and
        /// a list of one launches straight up.
        /// </summary>
        public void SpawnIngredientsOneOfEach(List<IngredientData> ingredientPool)
        {
            int directionModifier = 1;
            for (int i = 0; i < ingredientPool.Count; i++)
            {
                //Set initial position
                GameObject newIngredientBubble = MonoSingleton<PoolManager>.Instance.Spawn(ingredientBubble).gameObject;
                newIngredientBubble.transform.position = transform.position;

                //Set angle
                float calculatedAngle = 90;
                if (ingredientPool.Count > 1)
                {
                    // Spread objects evenly
                    float maxAngle = 90 + angleSpread / 2;
                    float minAngle = 90 - angleSpread / 2;
                    calculatedAngle = maxAngle - ((maxAngle - minAngle) / (ingredientPool.Count - 1)) * i;
                }
                // Calculate point in circle
                float xPos = transform.position.x + Mathf.Cos(calculatedAngle * Mathf.Deg2Rad);
                float yPos = transform.position.y + Mathf.Sin(calculatedAngle * Mathf.Deg2Rad);

                // set direction
                Vector3 direction = (new Vector3(xPos, yPos, 0f) - new Vector3(transform.position.x, transform.position.y, 0));
                direction.Normalize();
                newIngredientBubble.GetComponent<IngredientBubble>().StartSpawnAnimation(direction, initialExplosionForce);

                // set movment speed
                xPos = ingredientGeneralXSpeed * directionModifier;
                yPos = ingredientGeneralYSpeed;
                directionModifier *= -1;
                newIngredientBubble.GetComponent<IngredientBubble>().SetMovmementSpeed(new Vector2(xPos, yPos));

                // set ingredient to spawn
                newIngredientBubble.GetComponent<IngredientBubble>().SetIngredientData(ingredientPool[i]);
            }
        }
        #endregion
    }
}
