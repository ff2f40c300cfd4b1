using System.Collections.Generic;

namespace ZaltaZo.Common
{
    /// <summary>
    /// Reply with the next operations and the receipts of objects the user sent.
    /// </summary>
    public class ListOperations
    {
        public string MessageError { get; set; } = string.Empty;
        public List<Operation> Operations { get; set; }
        public List<OperationProcessRead> OperationsProcessedAndRead { get; set; }
    }
}
