/*
 * Plain data: a card name paired with minimum and maximum difficulty.
 */
namespace DrataBex
{
    public class BlueprintSaveState
    {
        public int minDifficulty;
        public int maxDifficulty;
        public string cardName;
    }
}
