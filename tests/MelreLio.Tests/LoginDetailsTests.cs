/*
 * Checks that the login details cycle through their hosts in turn and that the company is kept
 * when given and defaulted when not.
 */
using System.Collections.Generic;
using MelreLio.ESB;
using Xunit;

namespace MelreLio.Tests
{
    [Collection("bus")]
    public class LoginDetailsTests
    {
        [Fact]
        public void NextHostGoesRoundTheHostsInTurn()
        {
            LoginDetails.Set(new List<string> { "hostA", "hostB", "hostC" }, "guest", "guest", "testProvider", "acme");
            LoginDetails details = LoginDetails.Get();
            Assert.Equal("hostA", details.GetHost());
            details.NextHost();
            Assert.Equal("hostB", details.GetHost());
            // Two more steps from hostB go past hostC and wrap back to hostA.
            details.NextHost();
            details.NextHost();
            Assert.Equal("hostA", details.GetHost());
            Assert.Equal("acme", details.AsJson().GetString("company"));

            // With a single host, NextHost stays on it, and the four-argument Set fills in a
            // default company.
            LoginDetails.Set("localhost", "guest", "guest", "testProvider");
            LoginDetails.Get().NextHost();
            Assert.Equal("localhost", LoginDetails.Get().GetHost());
            Assert.Equal("examplecorp", LoginDetails.Get().GetCompany());
        }
    }
}
