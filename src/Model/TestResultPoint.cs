namespace CoCheckApp.Model
{
    /// <summary>
    /// One pressure sample of a test: its position in the test, its time in seconds from the
    /// start, and the pressure read.
    /// </summary>
    public class TestResultPoint
    {
        public int Position { get; set; }
        public double Interval { get; set; }
        public double Data { get; set; }
    }
}
