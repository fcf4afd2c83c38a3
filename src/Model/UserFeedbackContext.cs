namespace BelnoBex.Model
{
    /// <summary>
    /// The view the user is on, for feedback.
    /// </summary>
    public class UserFeedbackContext
    {
        public enum FeedBackContextEnum
        {
            MatchSerialNumberView
        }
    }
}
