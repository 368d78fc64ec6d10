/*
 * Checks the command console two ways: through the bus, where a subscriber sends console command
 * lines to an active provider and reads back the lines it answers, and directly on a parser with
 * no provider. The bus test changes the global log mask and sets it back at the end. It sits in
 * the "bus" xUnit collection, so it does not run in parallel with the other tests that share the
 * broker and the static login and log state. The last test feeds a parser a small command that
 * echoes its options, which pins down how option values are split.
 */
using System.Collections.Generic;
using System.Linq;
using MelreLio.CLI;
using MelreLio.ESB;
using MelreLio.JsonLib;
using MelreLio.Logging;
using MelreLio.Subscribers;
using Xunit;

namespace MelreLio.Tests
{
    [Collection("bus")]
    public class ConsoleTests
    {
        [Fact]
        public void ConsoleCommandsAnswerThroughTheProvider()
        {
            LoginDetails.Set("localhost", "guest", "guest", "testProvider");
            // The handler answers each request with a NAK, so the console lines the asserts expect
            // must come from the provider's own console, not from this handler.
            Provider provider = new Provider(request => EsbMessage.MakeControlReplyNak("testProvider", request, "not the console"));
            Assert.True(provider.TryActive());
            GenericSubscriber subscriber = new GenericSubscriber("testService");
            Assert.True(subscriber.Connect());
            int mask = Log.GetLogMask();
            // 0x6F is also the mask the configuration's logLevels give, as the "ll -r" step
            // checks, so the resets land on a known value.
            Log.SetLogMask(0x6F);

            // Sends one command line as a qqCliCommand request and returns the reply's "result"
            // lines. Every answer ends with the ">" prompt line, which is why "time" counts two
            // lines: its answer and the prompt.
            List<string> Run(string commandLine)
            {
                JsonObject command = new JsonObject();
                command.AddString("commandLine", commandLine);
                List<string> result = subscriber.Send("qqCliCommand", command).GetResult().GetStringArray("result");
                Assert.Equal(">", result.Last());
                return result;
            }

            Assert.Contains(Run("?"), line => line.StartsWith("esbstats"));
            Assert.Equal(2, Run("time").Count);
            Assert.StartsWith("Used Memory:", Run("mem")[0]);
            Assert.Contains(Run("thread"), line => line.StartsWith("proIncomingMessages"));
            Assert.Contains("the tests' provider", string.Join("\n", Run("config")));
            Assert.Contains("provider id = testProvider", Run("esbstats"));
            Assert.Contains("provider state = active", Run("esbstats"));
            // Turning DEBUG off clears just bit 0x8, so 0x6F becomes 0x67.
            Assert.Contains("DEBUG False", Run("ll -l DEBUG"));
            Assert.Equal(0x67, Log.GetLogMask());
            Run("ll -f");
            Assert.Equal(Log.GetFullLogMask(), Log.GetLogMask());
            // Back to the configuration's logLevels.
            Run("ll -r");
            Assert.Equal(0x6F, Log.GetLogMask());
            // An unknown command still answers with a message line followed by the prompt.
            Assert.Equal("command nosuch not available use ? to find available commands", Run("nosuch")[0]);

            Log.SetLogMask(mask);
            subscriber.Close();
            provider.TidyUp();
        }

        [Fact]
        public void ConsoleWithoutAProviderSaysSo()
        {
            CliParser parser = new CliParser();
            // A parser created without a provider answers provider commands with one fixed line
            // and no prompt.
            Assert.Equal(new List<string> { "this cli is not associated with a provider" }, parser.ProcessCommand("esbstats"));
            Assert.Equal(new List<string> { "this cli is not associated with a provider" }, parser.ProcessCommand("config"));
        }

        [Fact]
        public void OptionValuesRunToTheNextOptionAndKeepNegativeNumbers()
        {
            CliParser parser = new CliParser();
            parser.AddCommand(new EchoCommand());
            // Trace: "-5" is a negative number, not an option, so n runs on to "-5 3". s is "x y",
            // f has no value and gives "", and m parses as -2. The command name "Echo" still finds
            // the command registered as "echo".
            Assert.Equal(new List<string> { "-5 3", "x y", "", "-2" }, parser.ProcessCommand("Echo -n -5 3 -s x y -m -2 -f"));
            // A lone dash is no option.
            Assert.Equal(new List<string> { "", "x", "", "-1" }, parser.ProcessCommand("Echo -s x -"));
        }

        private class EchoCommand : CliCommand
        {
            /// <summary>
            /// Registered under the name "echo", with a help text.
            /// </summary>
            public EchoCommand() : base("echo", "echoes its options")
            {
            }

            /// <summary>
            /// Returns n, s, f and m in that order. A missing string option gives "" and a missing
            /// int option gives -1, as the second call above shows.
            /// </summary>
            public override List<string> ProcessCommand(CliParams cliParams)
            {
                return new List<string>
                {
                    cliParams.GetStringParam("n"), cliParams.GetStringParam("s"),
                    cliParams.GetStringParam("f"), cliParams.GetIntParam("m").ToString()
                };
            }
        }
    }
}
