// A time as C's struct tm, the way the page gives it (year from 1900, month 0-11) and the camera reads it in a media
// request: nine Int32, little-endian (sec, min, hour, mday, mon, year, wday, yday, isdst; the last three stay 0).
using System;

namespace WebViewer
{
    public class Struct_TM
    {
        int _year, _month, _day, _hour, _minute, _second;

        public Struct_TM(int year, int month, int day, int hour, int minute, int second)
        {
            _year = year;
            _month = month;
            _day = day;
            _hour = hour;
            _minute = minute;
            _second = second;
        }

        public byte[] ToByte()
        {
            byte[] tm = new byte[36];
            Buffer.BlockCopy(new int[] { _second, _minute, _hour, _day, _month, _year }, 0, tm, 0, 24);
            return tm;
        }
    }
}
