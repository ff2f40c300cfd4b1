using System.Collections.Generic;

namespace ZaltaZo.Common
{
    /// <summary>
    /// Request of operations after NextOperation, the last one applied, with the receipt keys
    /// already stored.
    /// </summary>
    public class SendNextOperations
    {
        public UserLogged Logged { get; set; }
        public long NextOperation { get; set; }
        public List<string> OperationsProcessedToDelete { get; set; }
        public List<string> OperationsReadToDelete { get; set; }
    }
}
