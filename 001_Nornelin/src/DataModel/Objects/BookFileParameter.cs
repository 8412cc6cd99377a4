/*
 * Wraps a single BookCover so it can travel as one parameter object.
 */
namespace Nornelin.DataModel.Objects
{
    public class BookFileParameter
    {
        public BookCover Cover { get; set; }        
    }
}
