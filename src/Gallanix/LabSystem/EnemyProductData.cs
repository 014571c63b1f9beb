/*
 * Tags an enemy product by category; Enemy.ForceNextMove looks up RUN and ASTONISHMENT.
 */
namespace Gallanix.LabSystem
{
    public class EnemyProductData : ProductData
    {
        public enum Category
        {
            NORMAL,
            ASTONISHMENT,
            RUN
        }

        public Category category;
    }
}
