/*
 * Observable state for one test selector button: its id, display name, tooltip and flags for best
 * test, in range, loaded and deleted. Each property raises a change notification through Set only
 * when its value actually changes.
 */
using GalaSoft.MvvmLight;

namespace CoCheckApp.ViewModel
{

    public class TestButton : ObservableObject
    {

        int _testId;
        string _testName;
        bool _isBestTest;
        bool _isInRange;
        bool _isLoaded;
        string _toolTip;
        bool _isDeleted;
        public TestButton(int testId)
        {

            this.TestId = testId;
            // The name defaults to the id as text and is overwritten below only for id 0.
            this.TestName = testId.ToString();
            this.IsBestTest = false;
            this.IsInRange = false;
            this.IsLoaded = false;
            this.IsDeleted = false;
            // Id 0 stands for the all-tests entry and gets the name All with the tooltip "Load all
            // tests". Any other id, for example 3, keeps the name 3 and gets the tooltip "Load
            // test 3".
            if (TestId != 0) this.Tooltip = "Load test " + this.TestName;
            else
            {
                this.Tooltip = "Load all tests";
                this.TestName = "All";
            }

        }
        public int TestId { get { return _testId; } set { Set(ref _testId, value); } }
        public string TestName { get { return _testName; } set { Set(ref _testName, value); } }
        public bool IsLoaded { get { return _isLoaded; } set { Set(ref _isLoaded, value); } }
        public bool IsBestTest { get { return _isBestTest; } set { Set(ref _isBestTest, value); } }
        public bool IsInRange { get { return _isInRange; } set { Set(ref _isInRange, value); } }
        public string Tooltip { get { return _toolTip; } set { Set(ref _toolTip, value); } }
        public bool IsDeleted { get { return _isDeleted; } set { Set(ref _isDeleted, value); } }




    }
}
