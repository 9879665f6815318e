namespace SydeVia.Wattle3.Common.Exceptions
{
    /// <summary>
    /// Хелпер для бросания исключений запрещенных в WCF.
    /// </summary>
    public static class WattleThrowsHelper
    {
        /// <summary>
        /// Бросить <see cref="SydeVia.Wattle3.Common.Exceptions.InternalException"/>.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        public static void ThrowInternalException(string message)
        {
            throw new InternalException(message);
        }

        /// <summary>
        /// Бросить <see cref="SydeVia.Wattle3.Common.Exceptions.InternalException"/>.
        /// </summary>
        /// <param name="internalException">Исключение.</param>
        public static void ThrowInternalException(InternalException internalException)
        {
            throw internalException;
        }

        /// <summary>
        /// Бросить <see cref="SydeVia.Wattle3.Common.Exceptions.WorkflowException"/>.
        /// </summary>
        /// <param name="workflowException">Исключение.</param>
        public static void ThrowWorkflowException(WorkflowException workflowException)
        {
            throw workflowException;
        }
    }
}
