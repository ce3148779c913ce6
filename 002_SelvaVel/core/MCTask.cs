using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SelvaVel
{
    /// <summary>
    /// One shared cancellation source for the background calculations. Every window resets it
    /// before it starts a task with cancellationToken; the calculations throw when it is
    /// cancelled. The core shows no windows itself: the application sets showMessage and
    /// askQuestion.
    /// </summary>
    public static class MCTask
    {
        public enum MCCancelWaitErrorMsg { TIMING_ERROR_MSG }

        private const int Const_waitForTaskMilliseconds = 5000;
        private const string Const_defaultCancelQuestion = "Angewählter Vorgang nicht möglich! Berechnung dauert noch an!\r\n\nSoll die Berechnung abgebrochen werden?";

        private static CancellationTokenSource cts = new CancellationTokenSource();
        public static CancellationToken cancellationToken { get; private set; } = cts.Token;

        /// <summary>
        /// Shows a message (text, caption). Without it nothing is shown.
        /// </summary>
        public static Action<string, string> showMessage = null;
        /// <summary>
        /// Asks a yes/no question (text, caption); true means yes. Without it the answer is yes.
        /// </summary>
        public static Func<string, string, bool> askQuestion = null;

        /// <summary>
        /// A new source for the next task. The old one is not cancelled, so a task still running
        /// goes on.
        /// </summary>
        public static void resetCtsAndToken()
        {
            cts = new CancellationTokenSource();
            cancellationToken = cts.Token;
        }

        /// <summary>
        /// False if no task runs. While t runs, asks whether to cancel it, cancels on yes, and
        /// returns true either way, so the caller leaves its action undone.
        /// </summary>
        public static bool questionForCancellation(Task t, string question = "")
        {
            if (t == null || t.IsCompleted) return false;
            if (askQuestion?.Invoke(string.IsNullOrEmpty(question) ? Const_defaultCancelQuestion : question, "Frage") ?? true)
            {
                cts.Cancel();
            }
            return true;
        }

        /// <summary>
        /// Waits a bounded time for t to end; true if it ran to completion.
        /// </summary>
        public static bool waitForTask(Task t, MCCancelWaitErrorMsg mode)
        {
            bool completed;
            try
            {
                completed = t == null || (t.Wait(Const_waitForTaskMilliseconds) && t.Status == TaskStatus.RanToCompletion);
            }
            catch (AggregateException)
            {
                completed = false;
            }
            if (!completed && mode == MCCancelWaitErrorMsg.TIMING_ERROR_MSG)
            {
                showMessage?.Invoke("Die Berechnung wurde nicht rechtzeitig beendet! Das Ergebnis wird nicht übernommen.", "Zeitfehler");
            }
            return completed;
        }

        /// <summary>
        /// True for a cancellation, also when it is wrapped in another exception.
        /// </summary>
        public static bool isOperationCanceledException(Exception e)
        {
            if (e is OperationCanceledException) return true;
            if (e is AggregateException ae) return ae.InnerExceptions.Any(isOperationCanceledException);
            return e?.InnerException != null && isOperationCanceledException(e.InnerException);
        }
    }
}
