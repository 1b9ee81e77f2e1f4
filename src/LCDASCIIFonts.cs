/*
 * Loads a fixed set of six LCD ASCII fonts once, in the static constructor, from text files in the
 * application base directory. It serves them by name, or the first one loaded as the default. If
 * any file fails to load, the type initializer throws, and every later use of the class fails too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VELNONIA.OzDCU
{
    internal static class LCDASCIIFonts
    {
        static LCDASCIIFonts()
        {
            string baseDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            string fileName;

            _fontList = new List<LCDASCIIFont>();

            LCDASCIIFont oneFont = null;

            fileName = Path.Combine(baseDir, "ascii_@DotumChe.txt");
            oneFont = new LCDASCIIFont() { Name = "@DotumChe" };
            oneFont.LoadFromFile(fileName);
            _fontList.Add(oneFont);

            fileName = Path.Combine(baseDir, "ascii_@Fixedsys.txt");
            oneFont = new LCDASCIIFont() { Name = "@Fixedsys" };
            oneFont.LoadFromFile(fileName);
            _fontList.Add(oneFont);

            fileName = Path.Combine(baseDir, "ascii_@DotumCheBig.txt");
            oneFont = new LCDASCIIFont() { Name = "@DotumCheBig" };
            oneFont.LoadFromFile(fileName);
            _fontList.Add(oneFont);

            fileName = Path.Combine(baseDir, "ascii_@DotumCheSmall.txt");
            oneFont = new LCDASCIIFont() { Name = "@DotumCheSmall" };
            oneFont.LoadFromFile(fileName);
            _fontList.Add(oneFont);

            fileName = Path.Combine(baseDir, "ascii_@DotumCheHuge.txt");
            oneFont = new LCDASCIIFont() { Name = "@DotumCheHuge" };
            oneFont.LoadFromFile(fileName);
            _fontList.Add(oneFont);

            fileName = Path.Combine(baseDir, "ascii_OCR_A_Std_Small.txt");
            // This name keeps the "ascii_" prefix, unlike the other five, so ByName must be passed
            // that exact string.
            oneFont = new LCDASCIIFont() { Name = "ascii_OCR_A_Std_Small" };
            oneFont.LoadFromFile(fileName);
            _fontList.Add(oneFont);
        }

        private static List<LCDASCIIFont> _fontList;

        public static LCDASCIIFont ByName(string name)
        {
            // SingleOrDefault returns null when no font matches and throws if two fonts share a
            // name.
            return _fontList.SingleOrDefault(ft => ft.Name == name);
        }

        public static LCDASCIIFont Default
        {
            get
            {
                LCDASCIIFont f = null;

                // The list is never emptied after loading, so this returns the first loaded font,
                // @DotumChe.
                if (_fontList.Count > 0)
                    f = _fontList[0];

                return f;
            }
        }
    }
}
