/* Resampler for the minute output.
 *
 * S holds the bar being aggregated. Every generated bar is passed to Feed(); it returns true when the bar
 * starts a new period and false when it was merged into S (rDad then holds the merged bar) or skipped.
 */
namespace BeldaNor;

/// <summary>
/// Holds one pending bar across calls, so feed it the bars of one symbol in time order and reset it
/// with a Date of -1 between series.
/// </summary>
internal sealed class MinAggregator
{
    private readonly ConvertOptions _opt;
    private readonly MarketTimes _mt;
    /// <summary>
    /// The bar being built for the current period; Date 0, as in default, means no bar is pending.
    /// </summary>
    private DadBar _s;

    public MinAggregator(ConvertOptions opt, MarketTimes mt)
    {
        _opt = opt;
        _mt = mt;
    }

    /// <summary>One candle per <paramref name="vSecs"/> seconds, aggregated onto the next boundary.</summary>
    public bool Feed(ref DadBar rDad, int vSecs, string symbol, bool allowNeg)
    {
        // A Date of -1 is a reset marker: the pending bar is dropped and nothing is emitted.
        if (rDad.Date == -1)
        {
            _s = default;
            return false;
        }

        // Bars with a non-positive price are skipped without touching the pending bar, unless
        // allowNeg is set.
        if (!allowNeg && (rDad.Open <= 0 || rDad.High <= 0 || rDad.Low <= 0 || rDad.Close <= 0))
        {
            return false;
        }

        // With no period length the bar passes through unchanged as a new period.
        if (vSecs <= 0)
        {
            return true;
        }

        int date = rDad.Date;
        // Date counts seconds, so the remainder by 86400 is the number of seconds since midnight.
        int timeOfDay = rDad.Date % 86400;
        // GetOpenClose fills Open and Close with the session bounds of this symbol and day, as
        // seconds of the day, and they are read right after the call.
        _mt.GetOpenClose(symbol, rDad.Date);
        int[] open = _mt.Open;
        int[] close = _mt.Close;
        int n = open.Length;

        // With FilterTime, a bar up to ten minutes before an open moves to open+1, and a bar up to
        // ten minutes after a close moves to close-1. For example, an open at 34200 turns a bar at
        // 34000 into 34201.
        if (_opt.FilterTime)
        {
            for (int i = 0; i < n; i++)
            {
                if (timeOfDay <= open[i] && timeOfDay > open[i] - 600)
                {
                    date = date - timeOfDay + open[i] + 1;
                }

                if (timeOfDay >= close[i] && timeOfDay < close[i] + 600)
                {
                    date = date - timeOfDay + close[i] - 1;
                }
            }
        }
        else if (timeOfDay <= open[0])
        {
            date = date - timeOfDay + open[0] + 1;
        }
        else if (timeOfDay >= close[n - 1])
        {
            date = date - timeOfDay + close[n - 1] - 1;
        }
        else
        {
            for (int i = 0; i < n - 1; i++)
            {
                if (timeOfDay == open[i + 1])
                {
                    date = date - timeOfDay + open[i + 1] + 1;
                }
                else if (timeOfDay == close[i])
                {
                    date = date - timeOfDay + close[i] - 1;
                }
                else if (timeOfDay > close[i] && timeOfDay < open[i + 1])
                {
                    date = date - timeOfDay + open[i + 1] + 1;
                }
            }
        }

        int periodEnd = 0;
        timeOfDay = date % 86400;
        int span = 0;
        // The decrement makes a stamp that lies exactly on a period end belong to that period.
        // With vSecs 60 and an open at 34200, a stamp of 34260 gives period 0 ending at 34260,
        // while 34261 gives period 1 ending at 34320.
        timeOfDay--;
        // session stays n unless the stamp lies inside a session; span adds up the trading seconds
        // of the earlier sessions, so periods count trading time across breaks.
        int session = n;
        for (int i = 0; i < n; i++)
        {
            if (timeOfDay >= open[i] && timeOfDay < close[i])
            {
                int period = (timeOfDay - open[i] + span) / vSecs;
                // periodEnd is first counted as trading time from the first open. The inner loop
                // then adds each passed break, or clamps to the last close. For sessions
                // 34200–41400 and 46800–54000 with vSecs 3600, a bar at 47000 gives period
                // (199+7200)/3600=2 and an end of 45000, which becomes 45000-41400+46800=50400.
                periodEnd = open[0] + (period * vSecs) + vSecs;
                for (int j = 0; j <= i; j++)
                {
                    if (periodEnd <= close[j])
                    {
                        continue;
                    }

                    if (j < n - 1)
                    {
                        periodEnd = periodEnd - close[j] + open[j + 1];
                    }
                    else
                    {
                        periodEnd = close[n - 1];
                    }
                }

                // Back to an absolute stamp: the bar's midnight plus the period end, where the +1
                // undoes the earlier decrement.
                periodEnd = date - (timeOfDay + 1) + periodEnd;
                session = i;
                break;
            }

            span += close[i] - open[i];
        }

        // A stamp outside every session, as can happen with FilterTime for bars more than ten
        // minutes away, is zeroed and dropped.
        if (session >= n)
        {
            rDad.Date = 0;
            return false;
        }

        if (periodEnd > 0)
        {
            rDad.Date = periodEnd;
        }

        if (_s.Date == 0)
        {
            _s = rDad;
            return true;
        }

        // For the same period end, the bar is merged: the highest high, the lowest low, the last
        // close, summed volume, the last OI, and Money either replaced (OI option) or summed. rDad
        // gets the merged bar.
        if (_s.Date == rDad.Date)
        {
            if (_s.High < rDad.High)
            {
                _s.High = rDad.High;
            }

            if (_s.Low > rDad.Low)
            {
                _s.Low = rDad.Low;
            }

            _s.Close = rDad.Close;
            _s.Volume += rDad.Volume;
            if (_opt.OI)
            {
                _s.Money = rDad.Money;
            }
            else
            {
                _s.Money += rDad.Money;
            }

            _s.OI = rDad.OI;
            rDad = _s;
            return false;
        }

        // A new period end replaces the pending bar, so the earlier bar is final once this returns
        // true.
        _s = rDad;
        return true;
    }
}

/// <summary>
/// Week/month resampler. Bar time stamps are cut to the day before grouping.
/// </summary>
internal sealed class WeekMonthAggregator
{
    /// <summary>
    /// The pending week or month bar; Date 0 means none.
    /// </summary>
    private DadBar _s;
    private readonly ConvertOptions _opt;

    public WeekMonthAggregator(ConvertOptions opt)
    {
        _opt = opt;
    }

    /// <summary>week == true: stamp is the Friday of the bar's week (Sunday counts to the next week),  week == false: last day of the month.</summary>
    public bool Feed(ref DadBar rDad, bool week, bool allowNeg)
    {
        if (rDad.Date == -1)
        {
            _s = default;
            return false;
        }

        if (!allowNeg && (rDad.Open <= 0 || rDad.High <= 0 || rDad.Low <= 0 || rDad.Close <= 0))
        {
            return false;
        }

        // The bar is cut to midnight first, so all bars of one day land in the same group.
        rDad.Date -= rDad.Date % 86400;
        DateTime day = VbCompat.FromTimeT(rDad.Date);
        int newDate;
        // Saturday steps back one day, Sunday goes forward five days, and Monday to Friday go
        // forward 5-dw days. For example, Wednesday (3) moves by two days to Friday.
        if (week)
        {
            DayOfWeek dw = day.DayOfWeek;
            newDate = rDad.Date;
            if (dw == DayOfWeek.Saturday)
            {
                newDate -= 86400;
            }
            else if (dw == DayOfWeek.Sunday)
            {
                newDate += 432000;
            }
            else
            {
                newDate += ((5 - (int)dw) * 86400);
            }
        }
        else
        {
            // The month end is the first day of the next month minus one day; December rolls the
            // year over first.
            int y = day.Year;
            int m = day.Month;
            if (m == 12)
            {
                y++;
                m = 1;
            }
            else
            {
                m++;
            }

            newDate = VbCompat.ToTimeT(new DateTime(y, m, 1).AddDays(-1));
        }

        rDad.Date = newDate;
        if (_s.Date == 0)
        {
            _s = rDad;
            return true;
        }

        // The merge rules are the same as for minute bars: max high, min low, last close, summed
        // volume, Money replaced or summed by the OI option, and the last OI.
        if (_s.Date == rDad.Date)
        {
            if (_s.High < rDad.High)
            {
                _s.High = rDad.High;
            }

            if (_s.Low > rDad.Low)
            {
                _s.Low = rDad.Low;
            }

            _s.Close = rDad.Close;
            _s.Volume += rDad.Volume;
            if (_opt.OI)
            {
                _s.Money = rDad.Money;
            }
            else
            {
                _s.Money += rDad.Money;
            }

            _s.OI = rDad.OI;
            rDad = _s;
            return false;
        }

        _s = rDad;
        return true;
    }
}
