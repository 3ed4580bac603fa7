using System.IO;
using Xunit;

/// <summary>
/// The PC's debug log requests through the session as RPMServices runs it.
/// </summary>
public class DebugAccessTests
{
    const string Log = "/tmp/debugaccess.log";

    [Fact]
    public void FollowStopAndClearALog()
    {
        File.WriteAllText(Log, "first");
        using (Session session = new Session())
        {
            Peer pc = session.Pc;
            pc.Request(@"STAF \tmp\debugaccess.log", "ACK_");
            Assert.Equal(@"NEFD \tmp\debugaccess.log: first", pc.Expect("NEFD"));
            File.AppendAllText(Log, " second");
            Assert.Equal(@"NEFD \tmp\debugaccess.log:  second", pc.Expect("NEFD"));

            pc.Request(@"CLER \tmp\debugaccess.log", "ACK_");
            Assert.Equal(0, new FileInfo(Log).Length);
            File.AppendAllText(Log, "third");
            Assert.Equal(@"NEFD \tmp\debugaccess.log: third", pc.Expect("NEFD"));

            pc.Request(@"STOF \tmp\debugaccess.log", "ACK_");
            File.AppendAllText(Log, "fourth");
            pc.Expect("ALIV", 6);
            Assert.DoesNotContain(pc.Printed, line => line.StartsWith("NEFD"));

            Assert.Equal("NACK 2", pc.Request(@"STAF \tmp\none.log", "NACK"));
        }
    }

    [Fact]
    public void MoreThanOneMessageCarriesLeavesTheOlderPartOut()
    {
        File.WriteAllText(Log, new string('a', 1000) + new string('b', 8192));
        using (Session session = new Session())
        {
            session.Pc.Request(@"STAF \tmp\debugaccess.log", "ACK_");
            string text = session.Pc.Expect("NEFD");
            Assert.Contains("skipped 1000 bytes", text);
            Assert.EndsWith("\n\n" + new string('b', 8192), text);
        }
    }
}
