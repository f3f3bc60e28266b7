/*
 * Supplies every image as a new, fully transparent 16x16 bitmap, made each time a property is
 * read. Nothing is cached, so two reads of the same property give two separate Bitmap objects, and
 * each caller owns the one it gets and may dispose it.
 */
using System.Drawing;

namespace LatticeFrameworkStudio.Properties
{
    /// <summary>
    /// The program's images: blank placeholders, one 16x16 image each.
    /// </summary>
    internal static class ImageResources
    {
        /// <summary>
        /// new Bitmap(width, height) uses 32-bit ARGB with every pixel zero, which is transparent
        /// black. Changing the size here changes every property below.
        /// </summary>
        private static Bitmap Blank()
        {
            return new Bitmap(16, 16);
        }

        /// <summary>
        /// Each property calls Blank again, so a caller that reads one in a loop allocates a new
        /// bitmap on every read.
        /// </summary>
        internal static Bitmap cf00 { get { return Blank(); } }
        internal static Bitmap cf00_0 { get { return Blank(); } }
        internal static Bitmap cf00_1 { get { return Blank(); } }
        internal static Bitmap cf00_2 { get { return Blank(); } }
        internal static Bitmap cf00_3 { get { return Blank(); } }
        internal static Bitmap cf00_4 { get { return Blank(); } }
        internal static Bitmap cf00_5 { get { return Blank(); } }
        internal static Bitmap cf00_6 { get { return Blank(); } }
        internal static Bitmap cf00_7 { get { return Blank(); } }
        internal static Bitmap cf00_8 { get { return Blank(); } }
        internal static Bitmap cf00_9 { get { return Blank(); } }
        internal static Bitmap cf01 { get { return Blank(); } }
        internal static Bitmap cf02 { get { return Blank(); } }
        internal static Bitmap cf03 { get { return Blank(); } }
        internal static Bitmap cf04 { get { return Blank(); } }
        internal static Bitmap cf05 { get { return Blank(); } }
        internal static Bitmap cf06 { get { return Blank(); } }
        internal static Bitmap cf07 { get { return Blank(); } }
        internal static Bitmap cf08 { get { return Blank(); } }
        internal static Bitmap cf09 { get { return Blank(); } }
        internal static Bitmap cf10 { get { return Blank(); } }
        internal static Bitmap cf11 { get { return Blank(); } }
        internal static Bitmap cf12 { get { return Blank(); } }
        internal static Bitmap cf13 { get { return Blank(); } }
        internal static Bitmap cf14 { get { return Blank(); } }
        internal static Bitmap cf15 { get { return Blank(); } }
        internal static Bitmap cf16 { get { return Blank(); } }
        internal static Bitmap DisconnectImage { get { return Blank(); } }
        internal static Bitmap ExportImage { get { return Blank(); } }
    }
}
