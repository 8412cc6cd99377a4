/*
 * Pairs an image path with an image name and holds no logic.
 */
namespace Nornelin.Settings
{
   public class PageBackgroundDescription
    {
        public string ImagePath { get; set; }
        public string ImageName { get; set; }
    }
}
