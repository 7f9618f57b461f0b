namespace BeldaNor;

// SKELETON: the conversion issue fills it.
internal sealed class MarketTimes
{
    public int[] Open = [];
    public int[] Close = [];
    public void GetOpenClose(string symbol, int date) => throw new NotImplementedException();
}
