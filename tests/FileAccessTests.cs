using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The PC's file requests through the session as RPMServices runs it, on files under /tmp.
/// </summary>
public class FileAccessTests : IDisposable
{
    const string Folder = "/tmp/fileaccess";
    const string Pc = @"C:\tmp\fileaccess\";
    Session session_;
    Peer pc_;

    public FileAccessTests()
    {
        if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        Directory.CreateDirectory(Folder + "/sub");
        File.WriteAllBytes(Folder + "/big.bin", Enumerable.Range(0, 20000).Select(i => (byte)i).ToArray());
        session_ = new Session();
        pc_ = session_.Pc;
    }

    public void Dispose()
    {
        session_.Dispose();
    }

    [Fact]
    public void DriveList()
    {
        Assert.Equal("ROOT C", pc_.Request("ROOT", "ROOT"));
    }

    [Fact]
    public void FolderListingOverSeveralSlicesGivesEachEntryOnce()
    {
        string[] names = Enumerable.Range(1000000000, 830).Select(i => i.ToString()).ToArray();
        foreach (string name in names) File.WriteAllText(Folder + "/sub/" + name, "");
        pc_.Request("DIR_ " + Pc + "sub", "DIR_ slice 1 of 2");
        List<string> printed = new List<string>();
        foreach (string next in new[] { "DIR_ slice 2 of 2", "ALIV" })
        {
            pc_.Request("ACK_", next);
            printed.AddRange(pc_.Printed);
        }
        Assert.Equal(names, printed.Select(line => line.Substring(2, 10)).OrderBy(name => name));
    }

    [Fact]
    public void FreeSpace()
    {
        string[] words = pc_.Request("FREE C", "FREE").Split(' ');
        Assert.InRange(long.Parse(words[1]), 1, long.Parse(words[4]));
    }

    [Fact]
    public void ReadAFileOfSeveralSlices()
    {
        pc_.Request("READ " + Pc + "big.bin " + Folder + "/copy", "READ slice 1 of 3");
        pc_.Request("ACK_", "READ slice 2 of 3");
        pc_.Request("ACK_", "READ slice 3 of 3");
        Assert.Equal(File.ReadAllBytes(Folder + "/big.bin"), File.ReadAllBytes(Folder + "/copy"));
    }

    [Fact]
    public void WriteAFileOfSeveralPdusAndSlices()
    {
        File.WriteAllBytes("/tmp/fileaccess-source", Enumerable.Range(0, 40000).Select(i => (byte)(i / 7)).ToArray());
        File.SetLastWriteTimeUtc("/tmp/fileaccess-source", new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc));
        pc_.Request("CREA " + Pc + "up.bin /tmp/fileaccess-source", "ACK_");
        for (int slice = 0; slice < 3; slice++) pc_.Request("TRAN", "ACK_");
        Assert.Equal(File.ReadAllBytes("/tmp/fileaccess-source"), File.ReadAllBytes(Folder + "/up.bin"));
        Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc), File.GetLastWriteTimeUtc(Folder + "/up.bin"));
    }

    [Fact]
    public void CreateAFolder()
    {
        pc_.Request("MDIR " + Pc + "new", "ACK_");
        Assert.True(Directory.Exists(Folder + "/new"));
    }

    [Fact]
    public void DeleteAFile()
    {
        pc_.Request("DEFI " + Pc + "big.bin", "ACK_");
        Assert.False(File.Exists(Folder + "/big.bin"));
    }

    [Fact]
    public void DeleteAnEmptyFolderAndOneWithContent()
    {
        pc_.Request("DEFO " + Pc + "sub 0", "ACK_");
        pc_.Request("DEFO " + Pc.TrimEnd('\\') + " 1", "ACK_");
        Assert.False(Directory.Exists(Folder));
    }

    [Fact]
    public void RenameAFileAndAFolder()
    {
        pc_.Request("RENA " + Pc + "big.bin " + Pc + "moved.bin", "ACK_");
        pc_.Request("RENA " + Pc + "sub " + Pc + "moved", "ACK_");
        Assert.True(File.Exists(Folder + "/moved.bin") && Directory.Exists(Folder + "/moved"));
    }

    [Fact]
    public void CancelAReadAndAWrite()
    {
        pc_.Request("READ " + Pc + "big.bin " + Folder + "/copy", "READ slice 1 of 3");
        pc_.Request("CANC", "ACK_");
        pc_.Request("ACK_", "ALIV", 6);
        Assert.DoesNotContain(pc_.Printed, line => line.StartsWith("READ"));

        pc_.Request("CREA " + Pc + "up.bin " + Folder + "/big.bin", "ACK_");
        pc_.Request("TRAN", "ACK_");
        pc_.Request("CANC", "ACK_");
        Assert.False(File.Exists(Folder + "/up.bin"));
    }

    [Fact]
    public void FailedRequestsAreRefusedWithTheirErrorCodes()
    {
        Assert.Equal("NACK 2", pc_.Request("READ " + Pc + "none " + Folder + "/copy", "NACK"));
        Assert.Equal("NACK 2", pc_.Request("DEFI " + Pc + "none", "NACK"));
        Assert.Equal("NACK 3", pc_.Request("DIR_ " + Pc + "none", "NACK"));
        Assert.Equal("NACK 145", pc_.Request("DEFO " + Pc.TrimEnd('\\') + " 0", "NACK"));
        Assert.Equal("NACK 183", pc_.Request("RENA " + Pc + "sub " + Pc + "big.bin", "NACK"));
        Assert.True(Directory.Exists(Folder + "/sub") && File.Exists(Folder + "/big.bin"));
    }
}
