/*
 * Computes five daily prayer times offline for a city from the sun's position. `For` converts the
 * date to a Julian day shifted by the city's longitude, then evaluates `Sun` near the expected
 * moment of each prayer to get declination and the equation of time. It turns those into hours of
 * local solar time and then into clock time for the zone offset `tz`. `Cities` and the two name
 * arrays are static lookup data. The order of `Names` and `NamesBn` matches the order of the
 * computed times.
 */
using System;
using System.Collections.Generic;

namespace MasterCleaner.Services
{
    public class City
    {
        public string Name { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public override string ToString() => Name;
    }

    // Offline prayer times computed from the sun's position.
    public static class PrayerTimes
    {
        public static readonly City[] Cities = {
            new City { Name = "Dhaka", Lat = 23.8103, Lng = 90.4125 },
            new City { Name = "Chattogram", Lat = 22.3569, Lng = 91.7832 },
            new City { Name = "Khulna", Lat = 22.8456, Lng = 89.5403 },
            new City { Name = "Rajshahi", Lat = 24.3745, Lng = 88.6042 },
            new City { Name = "Sylhet", Lat = 24.8949, Lng = 91.8687 },
            new City { Name = "Barishal", Lat = 22.7010, Lng = 90.3535 },
            new City { Name = "Rangpur", Lat = 25.7439, Lng = 89.2752 },
            new City { Name = "Mymensingh", Lat = 24.7471, Lng = 90.4203 },
        };
        public static readonly string[] Names = { "Fajr", "Dhuhr", "Asr", "Maghrib", "Isha" };
        public static readonly string[] NamesBn = { "ফজর", "যোহর", "আসর", "মাগরিব", "এশা" };

        /// <summary>
        /// Matches the name exactly and case-sensitively. An unknown or null name falls back to the
        /// first city, Dhaka, instead of failing.
        /// </summary>
        public static City FindCity(string name)
        {
            foreach (var c in Cities) if (c.Name == name) return c;
            return Cities[0];
        }

        public static Dictionary<string, TimeSpan> For(DateTime date, City city, double tz = 6.0)
        {
            // Subtracting longitude/360 moves the day's reference point from Greenwich to the
            // city. Dhaka moves back by about 0.251 of a day.
            double jd = Julian(date.Year, date.Month, date.Day) - city.Lng / 360.0;

            // Solar noon in local solar hours is 12 minus the equation of time. `Fix` keeps it in
            // [0, 24).
            Func<double, double> midDay = t => Fix(12 - Sun(jd + t).Eqt, 24);
            // `angle` is the sun's depth below the horizon. `h` is the hour angle, in hours, at
            // which the sun reaches that depth, and is subtracted for the morning time or added
            // for the evening time.
            Func<double, double, bool, double> angleTime = (angle, t, before) =>
            {
                double decl = Sun(jd + t).Decl;
                double noon = midDay(t);
                double v = (-Sin(angle) - Sin(decl) * Sin(city.Lat)) / (Cos(decl) * Cos(city.Lat));
                // Clamping keeps Acos defined when the sun never reaches the angle that day. `h`
                // then becomes 0 or 12 hours instead of NaN.
                double h = Acos(Math.Max(-1.0, Math.Min(1.0, v))) / 15.0;
                return noon + (before ? -h : h);
            };
            Func<double, double, double> asrTime = (factor, t) =>
            {
                double decl = Sun(jd + t).Decl;
                // The Asr angle comes from the shadow factor plus the tangent of the noon zenith
                // distance. It is negated because `angleTime` measures depth below the horizon,
                // and Asr happens with the sun above it.
                double angle = -Acot(factor + Tan(Math.Abs(city.Lat - decl)));
                return angleTime(angle, t, false);
            };

            // Each second argument is a rough fraction of the day at which that prayer falls, such
            // as 5/24 for early morning. It is used only to sample the sun's position near that
            // moment.
            var times = new[] {
                angleTime(18.0, 5.0 / 24.0, true),
                midDay(0.5),
                asrTime(2.0, 13.0 / 24.0),
                angleTime(0.833, 18.0 / 24.0, false),
                angleTime(18.0, 18.0 / 24.0, false)
            };

            var result = new Dictionary<string, TimeSpan>();
            for (int i = 0; i < times.Length; i++)
            {
                // Local solar time becomes clock time by adding the zone offset and removing
                // longitude/15. For Dhaka this is 6 - 6.0275, so about 1.65 minutes earlier.
                double hours = Fix(times[i] + tz - city.Lng / 15.0, 24.0);
                if (i == 1) hours += 2.0 / 60.0;   // Dhuhr: just past solar noon
                // The time is rounded to whole minutes. Keys are the English names, in the same
                // order as `times`.
                result[Names[i]] = TimeSpan.FromMinutes(Math.Round(hours * 60));
            }
            return result;
        }

        struct SunPos { public double Decl, Eqt; }

        static SunPos Sun(double jd)
        {
            double t = jd - 2451545.0;
            double g = Fix(357.529 + 0.98560028 * t, 360);
            double q = Fix(280.459 + 0.98564736 * t, 360);
            double l = Fix(q + 1.915 * Sin(g) + 0.020 * Sin(2 * g), 360);
            double e = 23.439 - 0.00000036 * t;
            double ra = Atan2(Cos(e) * Sin(l), Cos(l)) / 15.0;
            return new SunPos { Decl = Asin(Sin(e) * Sin(l)), Eqt = q / 15.0 - Fix(ra, 24) };
        }

        static double Julian(int y, int m, int d)
        {
            // January and February count as months 13 and 14 of the previous year, as the
            // Gregorian-to-Julian-day formula requires.
            if (m <= 2) { y--; m += 12; }
            double A = Math.Floor(y / 100.0);
            double B = 2 - A + Math.Floor(A / 4);
            return Math.Floor(365.25 * (y + 4716)) + Math.Floor(30.6001 * (m + 1)) + d + B - 1524.5;
        }

        /// <summary>
        /// This is a true modulo into [0, mod) for negative input too. For example, Fix(-30, 360)
        /// gives 330 and Fix(25.5, 24) gives 1.5.
        /// </summary>
        static double Fix(double a, double mod) { a -= mod * Math.Floor(a / mod); return a < 0 ? a + mod : a; }
        static double Rad(double d) { return d * Math.PI / 180.0; }
        static double Deg(double r) { return r * 180.0 / Math.PI; }
        /// <summary>
        /// The trig helpers work in degrees, so the astronomy formulas above can use degree
        /// constants directly.
        /// </summary>
        static double Sin(double d) { return Math.Sin(Rad(d)); }
        static double Cos(double d) { return Math.Cos(Rad(d)); }
        static double Tan(double d) { return Math.Tan(Rad(d)); }
        static double Asin(double x) { return Deg(Math.Asin(x)); }
        static double Acos(double x) { return Deg(Math.Acos(x)); }
        static double Atan2(double y, double x) { return Deg(Math.Atan2(y, x)); }
        static double Acot(double x) { return Deg(Math.Atan(1.0 / x)); }
    }
}
