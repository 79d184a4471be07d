namespace Ellemex.Framework.Picker
{
    using System.Diagnostics;
    using System.Text;

    /// <summary>
    /// Formats stack frames as text; the methods never throw and return an empty string when a
    /// trace cannot be taken.
    /// </summary>
    public static class TraceHelper
    {
        /// <summary>
        /// Gets call frame of the current context. 1 frame is returned.
        /// </summary>
        public static string CurrentCallFrame
        {
            get
            {
                return GetCallFrame(1);
            }
        }

        /// <summary>
        /// Gets call frame of the current context.
        /// </summary>
        /// <param name="skipFrames">frames to skip starting current frame</param>
        /// <returns>call frame found</returns>
        public static string GetCallFrame(int skipFrames)
        {
            try
            {
                // The extra 1 skips GetCallFrame itself, so skipFrames 0 starts at its caller;
                // true asks for file and line data where symbols allow.
                StackTrace stackTrace = new StackTrace(skipFrames + 1, true);
                return stackTrace.GetFrame(0).ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Gets call frames of the current context.
        /// </summary>
        /// <param name="skipFrames">frames to skip starting current frame</param>
        /// <param name="frameCount">count of frames to return</param>
        /// <returns>call frames found</returns>
        public static string GetCallFrame(int skipFrames, int frameCount)
        {
            try
            {
                StackTrace stackTrace = new StackTrace(skipFrames + 1, true);
                StringBuilder builder = new StringBuilder();
                // Stops at whichever limit comes first; a frameCount of 0 or less yields an empty
                // string.
                for (int i = 0; i < frameCount && i < stackTrace.FrameCount; i++)
                {
                    builder.AppendLine(stackTrace.GetFrame(i).ToString());
                }
                return builder.ToString();
            }
            catch
            {
                return "";
            }
        }
    }
}
