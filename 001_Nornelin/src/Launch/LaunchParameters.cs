/*
 * JSON contract for launch arguments; the explicit member names fix the keys, and the two ints
 * hold enum values cast to int.
 */
using System.Runtime.Serialization;

namespace Nornelin.Launch
{
    [DataContract]
    public class LaunchParameters
    {
        [DataMember(Name = "ParameterType")]
        public int ParameterType { get; set; }

        [DataMember(Name = "ActionType")]
        public int ActionType { get; set; }

        [DataMember(Name = "ActionArgs")]
        public string ActionArgs { get; set; }
    }

}
