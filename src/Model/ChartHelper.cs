/*
 * Turns recorded pressure test samples into LiveCharts line series for a WPF chart. GenerateGraph
 * draws one test's curve. Except for SNIP tests, it also adds a predicted level, average-window
 * markers and two fitted lines, MRPD and MRR, whose end points it computes from sample positions
 * stored on the test. GenerateMultiGraph overlays the curves of several tests and skips deleted
 * ones. Both close each curve with an extra point at the last sample's interval and zero height,
 * so the filled area returns to the baseline, and both return null instead of throwing when any
 * step fails.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;

namespace CoCheckApp.Model
{
    public static class ChartHelper
    {
        /// <summary>
        /// Returns the series for a single test, chosen by TestType, or null on any exception. An
        /// empty data list fails at the last-sample lookup and so yields null, as does a null
        /// argument.
        /// </summary>
        public static SeriesCollection GenerateGraph(TestResults testResults)
        {
            try
            {
                // Copies every sample as an (Interval, Data) point in stored order.
                List<ObservablePoint> list = new List<ObservablePoint>();
                foreach (TestResultPoint datum in testResults.data)
                {
                    list.Add(new ObservablePoint(datum.Interval, datum.Data));
                }
                // The closing point at the last interval with value 0 pulls the curve back to the
                // baseline, so the area filled down to AreaLimit 0 is closed at the right edge.
                TestResultPoint testResultPoint = testResults.data[testResults.data.Count - 1];
                list.Add(new ObservablePoint(testResultPoint.Interval, 0.0));
                // num and num2 are the MRPD x positions at the reference height and at zero, num3
                // and num4 the same for MRR, and num5 the reference height. All stay 0 for SNIP,
                // which draws neither line.
                double num = 0.0;
                double num2 = 0.0;
                double num3 = 0.0;
                double num4 = 0.0;
                double num5 = 0.0;
                if (testResults.TestType != TestType.SNIP)
                {
                    // Slope of the straight line through the MRPD start and finish samples. If
                    // both samples share an interval, the double division gives infinite or NaN
                    // coordinates rather than an exception.
                    double num7 = (testResults.data[testResults.MRPDFinishSamplePos].Data - testResults.data[testResults.MRPDStartSamplePos].Data) / (testResults.data[testResults.MRPDFinishSamplePos].Interval - testResults.data[testResults.MRPDStartSamplePos].Interval);
                    // Intercept at interval 0, from the start sample: y = slope * x + intercept.
                    double num8 = testResults.data[testResults.MRPDStartSamplePos].Data - num7 * testResults.data[testResults.MRPDStartSamplePos].Interval;
                    // The reference height is the peak pressure plus 10 percent, for example
                    // PeakPressure 40 gives 44. For MIP it is negated to -44, matching that test's
                    // negated predicted level.
                    num5 = (testResults.TestType != TestType.MIP) ? (testResults.PeakPressure + testResults.PeakPressure / 100.0 * 10.0) : (testResults.PeakPressure + testResults.PeakPressure / 100.0 * 10.0) * -1.0;
                    // Solves reference = slope * x + intercept for x. Example: start (1, 2) and
                    // finish (2, 6) give slope 4 and intercept -2, and with a reference of 11 this
                    // is (11 + 2) / 4 = 3.25.
                    num = (0.0 - num8) / num7 + num5 / num7;
                    // X where the MRPD line crosses zero, taken from the start sample: 1 - 2 / 4 =
                    // 0.5 in the same example, so the drawn segment runs from (0.5, 0) to (3.25,
                    // 11).
                    num2 = testResults.data[testResults.MRPDStartSamplePos].Interval - testResults.data[testResults.MRPDStartSamplePos].Data / num7;
                    // Same construction for the MRR line with its own start and finish samples.
                    // Its segment is drawn from the reference height down to the zero crossing.
                    double num9 = (testResults.data[testResults.MRRFinishSamplePos].Data - testResults.data[testResults.MRRStartSamplePos].Data) / (testResults.data[testResults.MRRFinishSamplePos].Interval - testResults.data[testResults.MRRStartSamplePos].Interval);
                    double num10 = testResults.data[testResults.MRRStartSamplePos].Data - num9 * testResults.data[testResults.MRRStartSamplePos].Interval;
                    num3 = (0.0 - num10) / num9 + num5 / num9;
                    num4 = testResults.data[testResults.MRRStartSamplePos].Interval - testResults.data[testResults.MRRStartSamplePos].Data / num9;
                }
                // Stays empty for a TestType outside the three handled cases, so such a test gives
                // a chart with no series rather than null.
                SeriesCollection result = new SeriesCollection();
                switch (testResults.TestType)
                {
                    // MEP: the test curve plus four dashed helper lines with transparent fill and
                    // no point markers, so only the test curve shows a filled area. The predicted
                    // level runs from interval 0 to the last sample. The average window is two
                    // vertical markers at its start and finish samples, with a NaN point placed
                    // between them to keep the pair apart.
                    case TestType.MEP:
                        result = new SeriesCollection
            {
                new LineSeries
                {
                    // AreaLimit 0 fills between the curve and zero, and a null PointGeometry hides
                    // the per-sample markers.
                    Title = LocalizationProvider.GetLocalizedValue<string>("graphTestResults"),
                    Values = new ChartValues<ObservablePoint>(list),
                    LineSmoothness = 0.0,
                    AreaLimit = 0.0,
                    PointGeometry = null
                },
                new LineSeries
                {
                    Title = LocalizationProvider.GetLocalizedValue<string>("lblPredicted"),
                    Values = new ChartValues<ObservablePoint>
                    {
                        new ObservablePoint(0.0, testResults.Predicted),
                        new ObservablePoint(testResults.data[testResults.data.Count - 1].Interval, testResults.Predicted)
                    },
                    StrokeDashArray = new DoubleCollection
                    {
                        2.0
                    },
                    LineSmoothness = 0.0,
                    Fill = Brushes.Transparent,
                    PointGeometry = null
                },
                new LineSeries
                {
                    Title = LocalizationProvider.GetLocalizedValue<string>("graphAverage"),
                    Values = new ChartValues<ObservablePoint>
                    {
                        new ObservablePoint(testResults.data[testResults.AveragePressureStartSamplePos].Interval, 0.0),
                        new ObservablePoint(testResults.data[testResults.AveragePressureStartSamplePos].Interval, testResults.data[testResults.AveragePressureStartSamplePos].Data),
                        new ObservablePoint(double.NaN, double.NaN),
                        new ObservablePoint(testResults.data[testResults.AveragePressureFinishSamplePos].Interval, testResults.data[testResults.AveragePressureFinishSamplePos].Data),
                        new ObservablePoint(testResults.data[testResults.AveragePressureFinishSamplePos].Interval, 0.0)
                    },
                    StrokeDashArray = new DoubleCollection
                    {
                        5.0
                    },
                    LineSmoothness = 0.0,
                    Fill = Brushes.Transparent,
                    PointGeometry = null
                },
                new LineSeries
                {
                    Title = "MRPD",
                    Values = new ChartValues<ObservablePoint>
                    {
                        new ObservablePoint(num2, 0.0),
                        new ObservablePoint(num, num5)
                    },
                    StrokeDashArray = new DoubleCollection
                    {
                        5.0
                    },
                    LineSmoothness = 0.0,
                    Fill = Brushes.Transparent,
                    PointGeometry = null
                },
                new LineSeries
                {
                    Title = "MRR",
                    Values = new ChartValues<ObservablePoint>
                    {
                        new ObservablePoint(num3, num5),
                        new ObservablePoint(num4, 0.0)
                    },
                    StrokeDashArray = new DoubleCollection
                    {
                        5.0
                    },
                    LineSmoothness = 0.0,
                    Fill = Brushes.Transparent,
                    PointGeometry = null
                }
            };
                        break;
                    // MIP: same layout as MEP, except the predicted level is negated. The MRPD and
                    // MRR end points already carry the negated reference height computed above.
                    case TestType.MIP:
                        result = new SeriesCollection
            {
                new LineSeries
                {
                    Title = LocalizationProvider.GetLocalizedValue<string>("graphTestResults"),
                    Values = new ChartValues<ObservablePoint>(list),
                    LineSmoothness = 0.0,
                    AreaLimit = 0.0,
                    PointGeometry = null
                },
                new LineSeries
                {
                    Title = LocalizationProvider.GetLocalizedValue<string>("lblPredicted"),
                    Values = new ChartValues<ObservablePoint>
                    {
                        new ObservablePoint(0.0, 0.0 - testResults.Predicted),
                        new ObservablePoint(testResults.data[testResults.data.Count - 1].Interval, 0.0 - testResults.Predicted)
                    },
                    StrokeDashArray = new DoubleCollection
                    {
                        2.0
                    },
                    LineSmoothness = 0.0,
                    Fill = Brushes.Transparent,
                    PointGeometry = null
                },
                new LineSeries
                {
                    Title = LocalizationProvider.GetLocalizedValue<string>("graphAverage"),
                    Values = new ChartValues<ObservablePoint>
                    {
                        new ObservablePoint(testResults.data[testResults.AveragePressureStartSamplePos].Interval, 0.0),
                        new ObservablePoint(testResults.data[testResults.AveragePressureStartSamplePos].Interval, testResults.data[testResults.AveragePressureStartSamplePos].Data),
                        new ObservablePoint(double.NaN, double.NaN),
                        new ObservablePoint(testResults.data[testResults.AveragePressureFinishSamplePos].Interval, testResults.data[testResults.AveragePressureFinishSamplePos].Data),
                        new ObservablePoint(testResults.data[testResults.AveragePressureFinishSamplePos].Interval, 0.0)
                    },
                    StrokeDashArray = new DoubleCollection
                    {
                        5.0
                    },
                    LineSmoothness = 0.0,
                    Fill = Brushes.Transparent,
                    PointGeometry = null
                },
                new LineSeries
                {
                    Title = "MRPD",
                    Values = new ChartValues<ObservablePoint>
                    {
                        new ObservablePoint(num2, 0.0),
                        new ObservablePoint(num, num5)
                    },
                    StrokeDashArray = new DoubleCollection
                    {
                        5.0
                    },
                    LineSmoothness = 0.0,
                    Fill = Brushes.Transparent,
                    PointGeometry = null
                },
                new LineSeries
                {
                    Title = "MRR",
                    Values = new ChartValues<ObservablePoint>
                    {
                        new ObservablePoint(num3, num5),
                        new ObservablePoint(num4, 0.0)
                    },
                    StrokeDashArray = new DoubleCollection
                    {
                        5.0
                    },
                    LineSmoothness = 0.0,
                    Fill = Brushes.Transparent,
                    PointGeometry = null
                }
            };
                        break;
                    // SNIP shows only the measured curve, so its MRPD, MRR and average sample
                    // positions are never read.
                    case TestType.SNIP:
                        result = new SeriesCollection
            {
                new LineSeries
                {
                    Title = LocalizationProvider.GetLocalizedValue<string>("graphTestResults"),
                    Values = new ChartValues<ObservablePoint>(list),
                    LineSmoothness = 0.0,
                    AreaLimit = 0.0,
                    PointGeometry = null
                }
            };
                        break;
                }
                return result;
            }
            catch (Exception)
            {
                // Any exception, such as an out-of-range sample position or an empty data list, is
                // reported as null, so callers must check for null before binding.
                return null;
            }
        }

        /// <summary>
        /// Overlays one series per non-deleted test, titled by position among the shown tests.
        /// Returns null if any step throws, for example when a shown test has no samples.
        /// </summary>
        public static SeriesCollection GenerateMultiGraph(List<TestResults> testResult)
        {
            try
            {
                SeriesCollection seriesCollection = new SeriesCollection();
                List<List<ObservablePoint>> list = new List<List<ObservablePoint>>();
                List<TestResults> shownTests = new List<TestResults>();
                // The curve list and shownTests are filled together, so index num in the second
                // loop refers to the same test in both.
                foreach (TestResults item in testResult)
                {
                    if (!item.IsDeleted)
                    {
                        list.Add(new List<ObservablePoint>());
                        shownTests.Add(item);
                        foreach (TestResultPoint datum in item.data)
                        {
                            list[list.Count - 1].Add(new ObservablePoint(datum.Interval, datum.Data));
                        }
                        // Closing point at zero height for the same reason as in GenerateGraph.
                        TestResultPoint testResultPoint = item.data[item.data.Count - 1];
                        list[list.Count - 1].Add(new ObservablePoint(testResultPoint.Interval, 0.0));
                    }
                }
                // num is the zero-based position among shown tests, displayed one-based. For tests
                // [deleted, normal, best] the titles are test 1 and best test 2, so deleted tests
                // leave no gap in the numbering.
                int num = 0;
                foreach (List<ObservablePoint> item2 in list)
                {
                    string title = string.Empty;
                    // IsBestTest changes only the label text; every test's series gets the same
                    // styling.
                    if (shownTests[num].IsBestTest)

                        title = string.Format("{0}: {1}", LocalizationProvider.GetLocalizedValue<string>("graphBestTest"), num + 1);

                    else
                        title = string.Format("{0}: {1}", LocalizationProvider.GetLocalizedValue<string>("graphTest"), num + 1);
                    seriesCollection.Add(new LineSeries
                    {
                        Title = title,
                        Values = new ChartValues<ObservablePoint>(item2),
                        StrokeDashArray = new DoubleCollection(2),
                        LineSmoothness = 0.0,
                        AreaLimit = 0.0,
                        PointGeometry = null
                    });
                    num++;
                }
                return seriesCollection;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
