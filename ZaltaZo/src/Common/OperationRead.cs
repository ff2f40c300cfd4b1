using System.Collections.Generic;

namespace ZaltaZo.Common
{
    /// <summary>
    /// Read receipts: the server entry keys of the objects read.
    /// </summary>
    public class OperationRead
    {
        public UserLogged Logged { get; set; }
        public List<string> ListOperationsRead { get; set; }
    }
}
