namespace CoCheckApp.Model
{
    /// <summary>
    /// A text for the main window's snackbar, sent on the default Messenger.
    /// </summary>
    public class SnackbarQueueObject
    {
        public string Content { get; set; }
        public bool Promote { get; set; }
    }
}
