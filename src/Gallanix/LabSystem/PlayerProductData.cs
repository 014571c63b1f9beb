/*
 * Extends the product card with one category, one of nine fixed kinds from physical attack to
 * running.
 */
namespace Gallanix.LabSystem
{
    public class PlayerProductData : ProductData
    {
        public enum Category
        {
            PHYSICAL_ATTACK,
            VERBAL_ATTACK,
            ENABLE,
            CRY,
            PARALYZE,
            ASK_FOR_HELP,
            ASSERTIVE,
            HIDE,
            RUN
        }

        public Category category;
    }
}
