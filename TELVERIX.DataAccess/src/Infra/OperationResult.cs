/*
 * Boolean outcome holder; True is one shared instance with a public setter.
 */
namespace TELVERIX.DataAccess.Infra
{
    public class OperationResult
    {
        public bool Result { get; set; }

        internal static OperationResult True = new OperationResult { Result = true };
    }
}
