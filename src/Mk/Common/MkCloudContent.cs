using System.Collections.ObjectModel;

namespace Mk.Common {
    /** Files downloaded from the cloud for display. */
    public class MkCloudContent {
        public ReadOnlyCollection<string> CurrentFiles { get; set; } = new ReadOnlyCollection<string>(new string[0]);
    }
}
