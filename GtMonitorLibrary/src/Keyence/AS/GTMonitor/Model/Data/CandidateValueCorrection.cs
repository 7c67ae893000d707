/*
 * String dictionary pairing candidate values with their meanings, serialized as CandidateValues
 * with Entry, Key and Value elements. The second constructor copies an existing dictionary.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Keyence.AS.GTMonitor.Model.Data
{
    [CollectionDataContract(Name = "CandidateValues", ItemName = "Entry", KeyName = "Key", ValueName = "Value", Namespace = "")]
    public class CandidateValueCorrection : Dictionary<string, string>
    {
        public CandidateValueCorrection()
        {

        }

        public CandidateValueCorrection(Dictionary<string, string> src)
            : base(src)
        {

        }
    }
}
