namespace BeldaNor.Tests;

public class SmokeTests
{
    [Fact]
    public void Decodes_a_built_wdz_chunk()
    {
        var wdz = TestData.Wdz(TestData.Sky, TestData.Chunk(true, 0, ("SH600000", "浦发银行", [TestData.Bar(TestData.T(2024, 1, 2), 10, 11, 9, 10.5f)])));
        var blk = WdzFile.GetBlock(wdz, 1);
        var plain = WdzCrypto.DecryptAndUnzip(blk.Payload, blk.OrigLen, TestData.Sky);
        Assert.NotNull(plain);
        var dad = new WddDecoder().Decode(plain!, true, wdz.Length, _ => true);
        Assert.Equal(16 + 32 + 32 + 32, dad.Length);
        Assert.Equal("SH600000", Gbk.FromBytes(dad.AsSpan(20, 12)).TrimEnd('\0'));
        Assert.Equal(10.5f, BitConverter.ToSingle(dad, 48 + 16));
    }
}
