/*
 * Drives a LiveCharts line chart from test results broadcast on the default MvvmLight messenger.
 * The constructor registers for every MessageObject. ProcessTestResults acts on Id 1, which
 * carries one TestResults payload, and on Id 2, which carries a list of TestResults. It builds the
 * series through ChartHelper on the UI thread and sets MaxXValue from the number of points.
 * Cleanup has to run when the view goes away so that the registration ends.
 */
using CoCheckApp.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LiveCharts;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;

namespace CoCheckApp.ViewModel
{
    public class ChartViewModel : ViewModelBase
    {
        private SeriesCollection _seriesCollection;
        private LiveCharts.Wpf.SectionsCollection _sectionsCollection;
        private Axis _axisX;
        private int _maxXValue;

        public SeriesCollection SeriesCollection { 
            get 
            { 
                return _seriesCollection; 
            }
            set 
            { 
                Set(ref _seriesCollection, value);
            }
        }

        public LiveCharts.Wpf.SectionsCollection SectionsCollection
        {
            get 
            { 
                return _sectionsCollection;
            }
            set 
            { 
                Set(ref _sectionsCollection, value);
            }
        }

        public Axis AxisX
        {
            get { return _axisX; }
            set { Set(ref _axisX, value); }
        }

        public int MaxXValue
        {
            get { return _maxXValue; }
            set { Set(ref _maxXValue, value); }
        }

        public ChartViewModel()
        {
            System.Console.WriteLine("CHART VIEW MODEL CREATED");
            SectionsCollection = new LiveCharts.Wpf.SectionsCollection();
            SeriesCollection = new SeriesCollection();
            // Registers for every MessageObject sent on the default messenger, so messages with
            // other Ids also arrive here and ProcessTestResults ignores them.
            Messenger.Default.Register<MessageObject>(this, ProcessTestResults);
        }

        private void ProcessTestResults(MessageObject msg)
        {
            System.Console.WriteLine("CHART VIEW MODEL PROCESSING MSG: " + msg.Id);
            try
            {
                if (msg.Id == 1)    // Single test graph msg
                {
                    System.Console.WriteLine("CHART PROCESSING MESSAGE");
                    TestResults testresult = msg.Payload as TestResults;

                    // The series and MaxXValue are bound to the view, so they are replaced on the
                    // UI dispatcher rather than on the sender's thread.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {

                        SeriesCollection = ChartHelper.GenerateGraph(testresult);
                        // MaxXValue is picked from the point count: more than 100 gives 6, 51 to
                        // 100 gives 4, and 50 or fewer gives 2, so 75 points gives 4.
                        if (testresult.data.Count > 50)
                            if (testresult.data.Count > 100)
                                MaxXValue = 6; 
                            else
                                MaxXValue = 4;
                        else
                            MaxXValue = 2;
                    });
                }
                else if (msg.Id == 2)   // Multi test graph msg
                {
                    System.Console.WriteLine("CHART PROCESSING MESSAGE");
                    List<TestResults> testresult = msg.Payload as List<TestResults>;

                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {

                        SeriesCollection = ChartHelper.GenerateMultiGraph(testresult);
                        int maxcount = 0;
                        // Each series is treated as a LineSeries and the longest one sets the
                        // count; with series of 40 and 120 values, maxcount ends at 120 and
                        // MaxXValue at 6.
                        foreach (LineSeries item in SeriesCollection)
                        {
                            if (item.Values.Count > maxcount)
                                maxcount = item.Values.Count;
                        }
                        if (maxcount > 50)
                            if (maxcount > 100)
                                MaxXValue = 6;
                            else
                                MaxXValue = 4;
                        else
                            MaxXValue = 2;
                    });
                }
            } catch(Exception e)
            {

            }
        }

        public override void Cleanup()
        {
            System.Console.WriteLine("CHART VIEW MODEL CLEARED");
            // The MvvmLight base Cleanup unregisters this instance from the messenger, so chart
            // messages stop arriving after it.
            base.Cleanup();
        }


    }
}
