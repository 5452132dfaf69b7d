/*
 * Tests the in-memory patient data service with no unit attached. A patient is filled in through
 * GetData's callback, results built by Result are saved, and the tests read back predicted values,
 * percentages, in-range and best flags, deletion marks and lookups. Each test builds its own
 * service, but the message-5 test shows a service also listens on the process-wide
 * Messenger.Default. Reference sets are named by their description labels, spelled as each enum
 * spells them: MEP labels read "yrs", MIP labels "years".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoCheckApp.Model;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace RPCheck.Tests
{
    public class PatientDataServiceTests
    {
        /// <summary>
        /// GetData's callback hands over the service's own patient object, so these edits stick;
        /// height and weight default to 170 and 70.
        /// </summary>
        internal static PatientDataService Patient(string gender, int age, int height = 170, int weight = 70)
        {
            PatientDataService service = new PatientDataService();
            service.GetData((patient, error) =>
            {
                patient.Gender = gender;
                patient.Age = age;
                patient.Height = height;
                patient.Weight = weight;
            });
            return service;
        }

        /// <summary>
        /// TestsInRange always gets ten entries: the given flags are padded with zeros and cut at
        /// ten, so inRange 1 gives [1,0,0,0,0,0,0,0,0,0]. Called positionally, the value after the
        /// average is bestId and the rest are the flags.
        /// </summary>
        internal static TestResults Result(int id, TestType type, string subType, double average, int bestId = 1, params int[] inRange)
        {
            return new TestResults
            {
                Id = id,
                TestType = type,
                SubTestType = subType,
                AveragePressure = average,
                BestTestId = bestId,
                TestsInRange = inRange.Concat(new int[10]).Take(10).ToList()
            };
        }

        /// <summary>
        /// Height is 140 in every row. MinPredicted is expected non-zero only for the SNIP set, and
        /// the percentage is average over predicted, e.g. 55 / 226.8 * 100 ≈ 24.25 for the first
        /// row.
        /// </summary>
        [Theory]
        [InlineData(TestType.MEP, "Black And Hyatt (20-74 yrs)", "Male", 40, 226.8, 0)]
        [InlineData(TestType.MEP, "Wilson (7-70 yrs)", "Female", 10, 72.0, 0)]
        [InlineData(TestType.MEP, "Wilson (7-70 yrs)", "Female", 30, 80.5, 0)]
        [InlineData(TestType.MIP, "Black And Hyatt (20-74 yrs)", "Female", 40, 83.6, 0)]
        [InlineData(TestType.MIP, "Wilson (7-70 years)", "Male", 12, 97.0, 0)]
        [InlineData(TestType.MIP, "Wilson (7-70 years)", "Male", 30, 111.1, 0)]
        [InlineData(TestType.MIP, "Wilson (7-70 years)", "Female", 16, 79.9, 0)]
        [InlineData(TestType.SNIP, "Uldry And Fitiing (20-80 yrs)", "Male", 40, 110.0, 70.968)]
        public void SaveTestResultsSetsPredictedAndPercentageForEachReferenceSet(TestType type, string subType, string gender, int age, double predicted, double minPredicted)
        {
            PatientDataService service = Patient(gender, age, height: 140);
            TestResults result = Result(1, type, subType, 55.0, inRange: 1);

            service.SaveTestResults(result);

            Assert.Equal(predicted, result.Predicted, 6);
            Assert.Equal(minPredicted, result.MinPredicted, 6);
            Assert.Equal(55.0 / predicted * 100, result.PredictedPercentage, 6);
        }

        [Fact]
        public void SaveTestResultsOutsideTheSetsAgesLeavesPredictedUnset()
        {
            // Age 80 lies outside the set's 20-74 range, so both figures stay at their default 0.
            PatientDataService service = Patient("Male", 80);
            TestResults result = Result(1, TestType.MEP, "Black And Hyatt (20-74 yrs)", 90.0, inRange: 1);

            service.SaveTestResults(result);

            Assert.Equal(0, result.Predicted);
            Assert.Equal(0, result.PredictedPercentage);
        }

        [Fact]
        public void SaveTestResultsFlagsInRangeAndBestAcrossTheListAndAddsAnIdOnce()
        {
            PatientDataService service = Patient("Male", 40);
            // The unit sends test 2 before test 1; its flags run by test Id, not by list order.
            TestResults second = Result(2, TestType.MEP, "Black And Hyatt (20-74 yrs)", 95.0, 1, 1, 1);
            TestResults first = Result(1, TestType.MEP, "Black And Hyatt (20-74 yrs)", 100.0, 1, 1, 0);
            service.SaveTestResults(second);
            service.SaveTestResults(first);

            Assert.True(first.InRange);
            Assert.False(second.InRange);
            Assert.True(first.IsBestTest);
            Assert.False(second.IsBestTest);

            // The unit sends test 2 again, now as the best and with test 1 out of range.
            service.SaveTestResults(Result(2, TestType.MEP, "Black And Hyatt (20-74 yrs)", 95.0, 2, 0, 1));

            // The resend with Id 2 adds no third entry, and its flags, bestId 2 and [0,1], land on
            // the objects saved first.
            Assert.Equal(2, service.TestsInMemoryCount());
            Assert.False(first.InRange);
            Assert.True(second.InRange);
            Assert.False(first.IsBestTest);
            Assert.True(second.IsBestTest);
        }

        [Fact]
        public void UpdatePredictedValuesRecomputesEveryResultForTheNewSet()
        {
            PatientDataService service = Patient("Male", 40);
            TestResults result = Result(1, TestType.MIP, "Black And Hyatt (20-74 yrs)", 80.0, inRange: 1);
            service.SaveTestResults(result);
            Assert.Equal(121.0, result.Predicted, 6);

            // 121.0 is the Black And Hyatt MIP figure for a 40-year-old man; switching the set
            // recomputes the same object to 100.8, giving 80 / 100.8 * 100 ≈ 79.37.
            service.UpdatePredictedValues("Wilson (7-70 years)", (done, error) => Assert.True(done));

            Assert.Equal("Wilson (7-70 years)", result.SubTestType);
            Assert.Equal(100.8, result.Predicted, 6);
            Assert.Equal(80.0 / 100.8 * 100, result.PredictedPercentage, 6);

            // A set with no equation for the patient's age leaves no predicted value.
            PatientDataService older = Patient("Male", 75);
            TestResults mep = Result(1, TestType.MEP, "Wilson (7-70 yrs)", 90.0, inRange: 1);
            older.SaveTestResults(mep);
            // Black And Hyatt covers 20-74, so at 75 the MEP result ends with no predicted value,
            // yet the callback still reports done.
            older.UpdatePredictedValues("Black And Hyatt (20-74 yrs)", (done, error) => Assert.True(done));
            Assert.Equal((0.0, 0.0), (mep.Predicted, mep.PredictedPercentage));

            // Choosing the SNIP set that a result was saved with gives back the same values.
            foreach (string gender in new[] { "Male", "Female" })
            {
                PatientDataService snip = Patient(gender, 40);
                // Saved with no in-range flags; reselecting the same SNIP set must reproduce both
                // Predicted and MinPredicted for each gender.
                TestResults saved = Result(1, TestType.SNIP, "Uldry And Fitiing (20-80 yrs)", 60.0);
                snip.SaveTestResults(saved);
                double predicted = saved.Predicted, minPredicted = saved.MinPredicted;

                snip.UpdatePredictedValues("Uldry And Fitiing (20-80 yrs)", (done, error) => Assert.True(done));

                Assert.Equal(predicted, saved.Predicted, 6);
                Assert.Equal(minPredicted, saved.MinPredicted, 6);
            }
        }

        [Fact]
        public void GetTestResultFromIdGivesThePercentageOfTheBestTest()
        {
            PatientDataService service = Patient("Male", 40);
            // Test 2 is the best (bestId 2) and averages 125, so test 1 scores 100 / 125 * 100 =
            // 80 and test 2 scores 100.
            service.SaveTestResults(Result(1, TestType.MEP, "Black And Hyatt (20-74 yrs)", 100.0, 2, 1, 1));
            service.SaveTestResults(Result(2, TestType.MEP, "Black And Hyatt (20-74 yrs)", 125.0, 2, 1, 1));

            TestResults best = null, other = null, missing = null;
            service.GetTestResultFromId(2, (result, error) => best = result);
            service.GetTestResultFromId(1, (result, error) => other = result);
            // No result has Id 7; the callback gets null instead of a result.
            service.GetTestResultFromId(7, (result, error) => missing = result);

            Assert.Equal(100.0, best.PercentageOfBestValue, 6);
            Assert.Equal(80.0, other.PercentageOfBestValue, 6);
            Assert.Null(missing);
        }

        [Fact]
        public void GetLastTestResultsWithNoResultsYetReportsAnError()
        {
            PatientDataService service = Patient("Female", 30);
            Exception failure = null;

            // With nothing saved, the failure arrives as the callback's error argument.
            service.GetLastTestResults((result, error) => failure = error);

            Assert.Equal("No test results", failure.Message);
        }

        [Fact]
        public void MarkTestAsDeletedFlagsTheResultAndKeepsIt()
        {
            PatientDataService service = Patient("Male", 40);
            service.SaveTestResults(Result(2, TestType.SNIP, "Uldry And Fitiing (20-80 yrs)", 70.0));
            service.SaveTestResults(Result(1, TestType.SNIP, "Uldry And Fitiing (20-80 yrs)", 60.0));

            // Test 1 stays in the list with IsDeleted set; the list keeps save order, so test 2
            // comes first.
            service.MarkTestAsDeleted(1, error => Assert.Null(error));

            List<TestResults> results = null;
            service.GetTestResults((list, error) => results = list);
            Assert.Equal(new[] { false, true }, results.Select(r => r.IsDeleted));
        }

        [Fact]
        public void MessageFiveClearsTheResultsInMemory()
        {
            PatientDataService service = Patient("Male", 40);
            service.SaveTestResults(Result(1, TestType.MIP, "Wilson (7-70 years)", 90.0, inRange: 1));

            // Messenger.Default is process-wide, so any service registered there gets this
            // message, not only the one built here.
            Messenger.Default.Send(new MessageObject { Id = 5 });

            Assert.Equal(0, service.TestsInMemoryCount());
            Assert.False(service.TestInMemory(1));
        }

        [Fact]
        public void GetValueFromDescriptionFindsTheSetByItsLabelOnly()
        {
            // Matching goes by the exact label: the MEP Wilson label reads "yrs", so the MIP
            // spelling "years" throws ArgumentException there, and a non-enum type argument throws
            // InvalidOperationException.
            Assert.Equal(MipSubTestTypes.Wilson, PatientDataService.GetValueFromDescription<MipSubTestTypes>("Wilson (7-70 years)"));
            Assert.Equal(SnipSubTestTypes.Uldry_And_Fitiing, PatientDataService.GetValueFromDescription<SnipSubTestTypes>("Uldry And Fitiing (20-80 yrs)"));
            Assert.Throws<ArgumentException>(() => PatientDataService.GetValueFromDescription<MepSubTestTypes>("Wilson (7-70 years)"));
            Assert.Throws<InvalidOperationException>(() => PatientDataService.GetValueFromDescription<string>("Wilson"));
        }
    }
}
