/*
 * Holds a pair of strings, a path and a body, each with a public getter and setter.
 */
namespace Reader.Shared.Objects
{
    public class BodyInnerXmlItem
    {
        public string Path
        {
            get;
            set;
        }
        public string Body
        {
            get;
            set;
        }
    }
}
