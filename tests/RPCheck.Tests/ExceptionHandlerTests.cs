/*
 * Checks how FullMessage flattens exception chains: nested messages go in brackets, a repeated
 * inner message appears once, and an aggregate brackets each of its exceptions.
 */
using System;
using CoCheckApp;
using Xunit;

namespace RPCheck.Tests
{
    public class ExceptionHandlerTests
    {
        [Fact]
        public void FullMessageJoinsInnerMessagesOnceEach()
        {
            Exception chain = new Exception("Saving failed, see inner exception.",
                new Exception("Disk full", new Exception("Disk full")));

            // The expected text also drops the outer message's ", see inner exception." tail.
            Assert.Equal("Saving failed [ Disk full ]", chain.FullMessage());
        }

        [Fact]
        public void FullMessageBracketsEachExceptionOfAnAggregate()
        {
            Exception aggregate = new AggregateException(new Exception("a"), new Exception("b", new Exception("c")));

            Assert.Equal("[ [a] [b [ c ]] ]", aggregate.FullMessage());
        }
    }
}
