using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Mk.Common {

    /** Static utilities: clocks, random picks, lists, text, numbers. Also the extension forms (list.Join,
     * list.PickRandom, list.SetList, dB conversions on float). */
    public static class MkUtil {
        private static readonly MkLog log = new MkLog(typeof(MkUtil));

        public const float Deg2Rad = (float)(Math.PI / 180.0);
        private const double Rad2Deg = 180.0 / Math.PI;
        /** Join with redact shortens each item longer than this, so that tokens and ids don't land whole in a log. */
        private const int RedactMaxItemLength = 16;

        private static readonly Stopwatch elapsed = Stopwatch.StartNew();
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /** Milliseconds since the library was loaded, monotonic. */
        public static int TimeElapsedMs { get { return (int)elapsed.ElapsedMilliseconds; } }

        /** Milliseconds since the device booted, including time asleep or paused. */
        public static long ElapsedRealtimeMs { get { return Environment.TickCount64; } }

        public static bool IsUnityInitDone { get; private set; }

        /** A developer's device: the environment sets MK_TEST_DEVICE=1. */
        public static bool IsTestDevice { get; private set; }

        /** The library keeps no per-thread state. */
        public static void RegisterUnityMainThread() {
        }

        public static void Init() {
            IsTestDevice = Environment.GetEnvironmentVariable("MK_TEST_DEVICE") == "1";
            IsUnityInitDone = true;
        }

        /** Called every frame on the main thread; the library keeps no per-frame state. */
        public static void Update() {
        }

        public static void RegisterPushNotification(string service, string registrationId) {
            log.Info("RegisterPushNotification ", service, " ", registrationId);
        }

        public static long ToEpochMs(DateTime t) {
            return (long)(t.ToUniversalTime() - Epoch).TotalMilliseconds;
        }

        public static DateTime FromEpochMs(long ms) {
            return Epoch.AddMilliseconds(ms);
        }

        /** Amplitude gain in dB to a linear factor: 0 dB is 1, -20 dB is 0.1. */
        public static float dB2Linear(this float dB) {
            return (float)Math.Pow(10.0, dB / 20.0);
        }

        /** Inverse of dB2Linear; 0 gives negative infinity. */
        public static float linear2dB(this float vLinear) {
            return (float)(20.0 * Math.Log10(vLinear));
        }

        /** Horizontal field of view of a camera with this vertical field of view and aspect (width / height). */
        public static float HorizontalFOVDegrees(float verticalFieldOfViewDegrees, float aspect) {
            double halfV = 0.5 * verticalFieldOfViewDegrees * Deg2Rad;
            return (float)(2.0 * Math.Atan(Math.Tan(halfV) * aspect) * Rad2Deg);
        }

        /** Weight 0..1 of tNow between tStart and tEnd. */
        public static float ComputeEffectW(long tNow, long tStart, long tEnd) {
            if (tEnd <= tStart) {
                return 1f;
            }
            return Math.Clamp((float)(tNow - tStart) / (tEnd - tStart), 0f, 1f);
        }

        public static bool isNaN(this Vector3 v) { return float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z); }

        /** Whether each coordinate of a is within epsilon of b's. */
        public static bool AlmostEquals(this Vector3 a, Vector3 b, float epsilon) {
            return Math.Abs(a.x - b.x) <= epsilon && Math.Abs(a.y - b.y) <= epsilon && Math.Abs(a.z - b.z) <= epsilon;
        }

        /** Degrees to turn b about the up axis so that it points along a, in (-180, 180]; positive turns z
         * toward x (clockwise seen from above), as Quaternion.AngleAxis(angle, Vector3.up) does. */
        public static float rotationTo(Vector2 a, Vector2 b) {
            double d = (Math.Atan2(a.x, a.y) - Math.Atan2(b.x, b.y)) * Rad2Deg;
            return (float)(d > 180 ? d - 360 : d <= -180 ? d + 360 : d);
        }

        /** rotationTo on the x and z of a and b. */
        public static float rotationXZTo(Vector3 a, Vector3 b) {
            return rotationTo(new Vector2(a.x, a.z), new Vector2(b.x, b.z));
        }

        /** A random direction of length 1. */
        public static Vector2 RandomDirection() {
            double angle = 2 * Math.PI * System.Random.Shared.NextDouble();
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }

        /** Whether the rectangles min0..max0 and min1..max1 overlap. */
        public static bool IsOverlappingRectangle(Vector2 min0, Vector2 max0, Vector2 min1, Vector2 max1) {
            return min0.x <= max1.x && min1.x <= max0.x && min0.y <= max1.y && min1.y <= max0.y;
        }

        /** Squared distance from p to the segment a..b; closest is set to the nearest point on it. */
        public static float MinSqrDistanceToLineSegment(Vector2 a, Vector2 b, Vector2 p, ref Vector2 closest) {
            Vector2 ab = b - a;
            float lengthSqr = ab.sqrMagnitude;
            float t = lengthSqr > 0 ? Math.Clamp(((p.x - a.x) * ab.x + (p.y - a.y) * ab.y) / lengthSqr, 0f, 1f) : 0f;
            closest = a + ab * t;
            return (p - closest).sqrMagnitude;
        }

        public static float RandomFloat() { return System.Random.Shared.NextSingle(); }
        public static int RandomInt(int n) { return System.Random.Shared.Next(n); }
        public static long RandomLong() { return System.Random.Shared.NextInt64(); }

        public static T PickRandom<T>(this IList<T> items) {
            return items[RandomInt(items.Count)];
        }

        public static void Shuffle<T>(IList<T> items) {
            for (int i = items.Count - 1; i > 0; i--) {
                int j = RandomInt(i + 1);
                T t = items[i];
                items[i] = items[j];
                items[j] = t;
            }
        }

        /** The item with the smallest value, or default when there are none. */
        public static T FindMinimum<T>(IEnumerable<T> items, Func<T, float> value) {
            T best = default(T);
            float bestValue = float.PositiveInfinity;
            foreach (T item in items) {
                float v = value(item);
                if (v < bestValue) {
                    best = item;
                    bestValue = v;
                }
            }
            return best;
        }

        public static List<T> NewList<T>(params T[] items) {
            return new List<T>(items);
        }

        /** Replaces the list's content with the items. */
        public static void SetList<T>(this List<T> list, IEnumerable<T> items) {
            list.Clear();
            list.AddRange(items);
        }

        public static T[] GetValues<T>() {
            return (T[])Enum.GetValues(typeof(T));
        }

        public static string Join<T>(this IEnumerable<T> items, string separator = ", ", bool redact = false) {
            return string.Join(separator, items.Select(x => {
                string s = x == null ? "null" : Convert.ToString(x, CultureInfo.InvariantCulture);
                return redact && s.Length > RedactMaxItemLength ? s.Substring(0, RedactMaxItemLength) + "..." : s;
            }));
        }

        public static bool IsNullOrEmpty(string s) { return string.IsNullOrEmpty(s); }

        public static bool IsBlank(string s) { return string.IsNullOrWhiteSpace(s); }

        public static int ParseInt(string s) { return int.Parse(s, CultureInfo.InvariantCulture); }

        public static string ToStringInvarient(int i) { return i.ToString(CultureInfo.InvariantCulture); }

        public static string LongToHex(long v) { return v.ToString("X", CultureInfo.InvariantCulture); }

        /** Something@something.something */
        public static bool IsValidEmailIsh(string s) {
            int at = s.IndexOf('@');
            int dot = s.LastIndexOf('.');
            return at > 0 && dot > at + 1 && dot < s.Length - 1 && s.IndexOf('@', at + 1) < 0;
        }

        public static Gamecore.MkStatKeyInfo Info(this Gamecore.MkStatKey key) {
            return Gamecore.MkStatKeyInfo.Get(key);
        }

        /** A hero that isn't sold, or whose product the user has (or every hero with MkGame.DbgUnlockAll). */
        public static bool IsOwned(this IMkUnitStats u) {
            return u.Product == null || Gamecore.MkGame.DbgUnlockAll
                || MkStore.FindItemInventory(u.Product.ProductId, MkStore.GetItemInventorySnapshot()) != null;
        }

        /** The hero's product costs nothing at tPrice. */
        public static bool IsFree(this IMkUnitStats u, long tPrice) {
            return u.Product != null && u.Product.GetPrice(tPrice).IsFree;
        }

        public static bool IsLocked(IMkUnitStats u, long tPrice) {
            return !u.IsOwned() && !u.IsFree(tPrice);
        }
    }
}
