/*
 * Defines the XML-serializable pattern model and loads it into one shared Patterns object.
 * LoadFromXmlFile finds patterns.xml, deserializes it with DTD processing prohibited, and makes
 * the result the shared instance. It then walks each pattern's PageInfo and Line entries and
 * converts their coordinate text to floats through ConvValue. Percentage coordinates are scaled by
 * that pattern's own width and height. Callers read the data through Patterns.Instance, which
 * gives an empty pattern list until a load succeeds or a value is assigned.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace PDFin1
{
    /// <summary>
    /// x and y keep the coordinate text exactly as written in the XML; after each load, xValue and
    /// yValue are overwritten with the numbers ConvValue derives from it.
    /// </summary>
    public class PageInfo
    {
        public float m11;
        public float m12;
        public float m21;
        public float m22;
        public string x;
        public string y;
        [NonSerializedAttribute]
        public float xValue;
        public float yValue;

    }

    public class LineDash
    {
        public float value = 0.0f;
    }

    /// <summary>
    /// The endpoint texts x1 to y2 use the formats ConvValue accepts; the matching Value fields are
    /// recomputed from them after every load.
    /// </summary>
    public class Line
    {
        public string x1;
        public string y1;
        public string x2;
        public string y2;
        [NonSerializedAttribute]
        public float x1Value;
        public float y1Value;
        public float x2Value;
        public float y2Value;
    }

    public class LineInfo
    {
        public float lineWidth = 0.0f;
        public float linePhase = 0.0f;
        public string lineColor = "000000";

        /// <summary>
        /// The attribute tells XmlSerializer which element type the untyped ArrayList holds, so it
        /// can read and write the items.
        /// </summary>
        [XmlArrayItem(typeof(LineDash))]
        public ArrayList lineDashList = new ArrayList();

        [XmlArrayItem(typeof(Line))]
        public ArrayList lineList = new ArrayList();

    }

    public class Pattern
    {
        public string name;
        public int numberInPage;
        public float rate;
        /// <summary>
        /// Percentage coordinates in this pattern's pages and lines are scaled against width (the
        /// default) or height.
        /// </summary>
        public float width;
        public float height;
        public string imagePath;
        public string outputSuffix;

        [XmlArrayItem(typeof(PageInfo))]
        public ArrayList pageInfoList = new ArrayList();

        [XmlArrayItem(typeof(LineInfo))]
        public ArrayList lineInfoList = new ArrayList();
    }

    public class Patterns
    {
        [NonSerializedAttribute]
        private static Patterns _instance;
        /// <summary>
        /// The getter creates an empty Patterns on first use, so it never returns null unless null
        /// is assigned. XmlIgnore keeps this static property out of the XML.
        /// </summary>
        [XmlIgnore]
        public static Patterns Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Patterns();
                }
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }

        [XmlArrayItem(typeof(Pattern))]
        public ArrayList patternList = new ArrayList();

        /// <summary>
        /// LocalUserAppDataPath usually ends with a version folder, so cutting it at the version
        /// text gives a folder shared by all versions. If the version text is not in the path,
        /// IndexOf returns -1, Substring throws, and the startup folder is used instead.
        /// </summary>
        private static string GetPatternsPath()
        {
            string appPath = System.Windows.Forms.Application.StartupPath;
            try
            {
                int indexVerPath = System.Windows.Forms.Application.LocalUserAppDataPath.IndexOf(System.Windows.Forms.Application.ProductVersion);
                appPath = System.Windows.Forms.Application.LocalUserAppDataPath.Substring(0, indexVerPath);
            }
            catch { }
            return appPath;
        }
        private static string GetPatternsFilePath()
        {
            return Path.Combine(GetPatternsPath(), "patterns.xml");
        }

        public static void LoadFromXmlFile()
        {
            FileStream sr = null;
            try
            {

                string patternsFilePath = GetPatternsFilePath();

                // FileMode.Open throws if the file is missing; the exception reaches the caller
                // and Instance keeps its previous value.
                sr = new FileStream(patternsFilePath, FileMode.Open, FileAccess.Read);

                XmlSerializer serializer = new XmlSerializer(typeof(Patterns));
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // With DTDs prohibited and no resolver, an input with a DTD throws instead of
                // being expanded or fetching outside resources.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                XmlReader reader = XmlReader.Create(sr, readerSettings);
                object result = serializer.Deserialize(reader);

                sr.Close();
                // Instance is replaced before any conversion. If a coordinate later fails to
                // parse, the new patterns stay in place with the unconverted values left as they
                // were.
                Instance = (Patterns)result;

                foreach (Pattern pattern in Instance.patternList)
                {
                    foreach (PageInfo pageInfo in pattern.pageInfoList)
                    {
                        pageInfo.xValue = ConvValue(pattern.width, pattern.height, pageInfo.x);
                        pageInfo.yValue = ConvValue(pattern.width, pattern.height, pageInfo.y);
                    }
                    foreach (LineInfo lineInfo in pattern.lineInfoList)
                    {
                        foreach (Line line in lineInfo.lineList)
                        {
                            line.x1Value = ConvValue(pattern.width, pattern.height, line.x1);
                            line.y1Value = ConvValue(pattern.width, pattern.height, line.y1);
                            line.x2Value = ConvValue(pattern.width, pattern.height, line.x2);
                            line.y2Value = ConvValue(pattern.width, pattern.height, line.y2);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure goes back to the caller; the finally block still closes the stream,
                // and closing it a second time has no effect.
                throw ex;
            }
            finally
            {
                if (sr != null) sr.Close();
            }
        }
        /// <summary>
        /// "w50%" with width 200 gives 100; "h25%" with height 400 gives 100; "30%" with width 200
        /// gives 60; "12.5" gives 12.5. Numbers are always parsed with the invariant culture, so a
        /// dot is the decimal separator.
        /// </summary>
        private static float ConvValue(float width, float height, string str)
        {
            float ret = 0.0f;
            if (str.EndsWith("%"))
            {
                String numberText = str.Substring(0, str.Length - 1);
                // The prefix test ignores case, and the stripped prefix is only the first
                // character, so "W10%" works the same as "w10%".
                if (str.ToLower().StartsWith("w"))
                {
                    numberText = numberText.Substring(1, numberText.Length - 1);
                    ret = width * (float.Parse(numberText, CultureInfo.InvariantCulture) / 100f);
                }
                else if (str.ToLower().StartsWith("h"))
                {
                    numberText = numberText.Substring(1, numberText.Length - 1);
                    ret = height * (float.Parse(numberText, CultureInfo.InvariantCulture) / 100f);
                }
                else
                {
                    ret = width * (float.Parse(numberText, CultureInfo.InvariantCulture) / 100f);
                }
            }
            else
            {
                // A null string throws at the EndsWith check, and text that is not a number throws
                // FormatException.
                ret = float.Parse(str, CultureInfo.InvariantCulture);
            }

            return ret;
        }

    }
}
