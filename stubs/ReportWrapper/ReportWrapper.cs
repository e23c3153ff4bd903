// A small working replacement for the native report engine behind MelviRix.ReportWrapper,
// which cannot be had here. It fills a .docx template from the report data file with the
// Open XML SDK: {Name} placeholders, array table rows and pictures.
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace MelviRix.ReportWrapper
{
    public static class ReportWrapper
    {
        private class Report
        {
            public WordprocessingDocument Document;
            public JObject Data;
            public string ResourcePath;
        }

        private static readonly Regex placeholder = new Regex(@"\{([^{}]+)\}");
        private static readonly Dictionary<string, PartTypeInfo> imageTypes = new Dictionary<string, PartTypeInfo>
        {
            { ".png", ImagePartType.Png },
            { ".jpg", ImagePartType.Jpeg },
            { ".jpeg", ImagePartType.Jpeg },
            { ".gif", ImagePartType.Gif },
            { ".bmp", ImagePartType.Bmp }
        };
        private static readonly Dictionary<IntPtr, Report> reports = new Dictionary<IntPtr, Report>();
        private static JObject data;
        private static int lastHandle;

        /// <summary>
        /// Readies the engine; this replacement has no window to show, so visible is not used.
        /// </summary>
        public static bool RTInitialize(bool visible)
        {
            return true;
        }

        /// <summary>
        /// Releases every open document and the data.
        /// </summary>
        public static void RTFinialize()
        {
            foreach (Report report in reports.Values)
            {
                report.Document.Dispose();
            }
            reports.Clear();
            data = null;
        }

        /// <summary>
        /// Reads the JSON data file; false when it is missing or not JSON.
        /// </summary>
        public static bool RTSetDataFile(string path)
        {
            try
            {
                data = JObject.Parse(File.ReadAllText(path));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens an in-memory copy of the .docx template, bound to the data object under key; a
        /// template that is missing or not a .docx throws. File names in the data are found in
        /// resourcePath, which ends in a backslash.
        /// </summary>
        public static IntPtr RTOpen(string templatePath, string key, string resourcePath)
        {
            MemoryStream stream = new MemoryStream();
            using (FileStream template = File.OpenRead(templatePath))
            {
                template.CopyTo(stream);
            }
            WordprocessingDocument document = WordprocessingDocument.Open(stream, true);
            IntPtr handle = new IntPtr(++lastHandle);
            reports[handle] = new Report { Document = document, Data = data[key] as JObject, ResourcePath = resourcePath.TrimEnd('\\') };
            return handle;
        }

        /// <summary>
        /// Fills the template: a table row holding an array field becomes one row per element, a
        /// placeholder naming an image file in the resource folder becomes that picture, and any
        /// other placeholder gets its field's value. clearMissing clears the placeholders that
        /// the data has no field for.
        /// </summary>
        public static bool RTReplace(IntPtr handle, bool clearMissing)
        {
            Report report;
            if (!reports.TryGetValue(handle, out report) || report.Data == null)
            {
                return false;
            }
            MainDocumentPart mainPart = report.Document.MainDocumentPart;
            Body body = mainPart.Document.Body;
            foreach (TableRow row in body.Descendants<TableRow>().ToList())
            {
                JArray items = placeholder.Matches(TextOf(row)).Select(m => report.Data[m.Groups[1].Value]).OfType<JArray>().FirstOrDefault();
                if (items != null)
                {
                    foreach (JToken item in items)
                    {
                        TableRow copy = (TableRow)row.CloneNode(true);
                        List<JToken> values = item.Children().ToList();
                        List<TableCell> cells = copy.Elements<TableCell>().ToList();
                        for (int i = 0; i < cells.Count; i++)
                        {
                            SetText(cells[i].Elements<Paragraph>().First(), i < values.Count ? values[i].ToString() : "");
                        }
                        row.InsertBeforeSelf(copy);
                    }
                    row.Remove();
                }
            }
            foreach (Paragraph paragraph in body.Descendants<Paragraph>().ToList())
            {
                string text = TextOf(paragraph);
                if (!placeholder.IsMatch(text))
                {
                    continue;
                }
                List<string> pictures = new List<string>();
                SetText(paragraph, placeholder.Replace(text, m =>
                {
                    JToken value = report.Data[m.Groups[1].Value];
                    if (value == null)
                    {
                        return clearMissing ? "" : m.Value;
                    }
                    string valueText = value.ToString();
                    string picturePath = Path.Combine(report.ResourcePath, valueText);
                    if (value.Type == JTokenType.String && imageTypes.ContainsKey(Path.GetExtension(valueText).ToLowerInvariant()) && File.Exists(picturePath))
                    {
                        pictures.Add(picturePath);
                        return "";
                    }
                    return valueText;
                }));
                foreach (string picturePath in pictures)
                {
                    paragraph.AppendChild(new Run(MakePicture(mainPart, picturePath)));
                }
            }
            return true;
        }

        /// <summary>
        /// Asks the document to update its fields when it is opened; false for an unknown handle.
        /// </summary>
        public static bool RTUpdateFields(IntPtr handle)
        {
            Report report;
            if (!reports.TryGetValue(handle, out report))
            {
                return false;
            }
            MainDocumentPart mainPart = report.Document.MainDocumentPart;
            DocumentSettingsPart settingsPart = mainPart.DocumentSettingsPart ?? mainPart.AddNewPart<DocumentSettingsPart>();
            if (settingsPart.Settings == null)
            {
                settingsPart.Settings = new Settings();
            }
            if (settingsPart.Settings.GetFirstChild<UpdateFieldsOnOpen>() == null)
            {
                settingsPart.Settings.AddChild(new UpdateFieldsOnOpen { Val = true });
            }
            return true;
        }

        /// <summary>
        /// Writes the filled document to path; false when it cannot.
        /// </summary>
        public static bool RTSaveAsDoc(IntPtr handle, string path)
        {
            Report report;
            if (!reports.TryGetValue(handle, out report))
            {
                return false;
            }
            try
            {
                report.Document.Clone(path).Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void RTClose(IntPtr handle)
        {
            Report report;
            if (reports.TryGetValue(handle, out report))
            {
                report.Document.Dispose();
                reports.Remove(handle);
            }
        }

        private static string TextOf(OpenXmlElement element)
        {
            return string.Concat(element.Descendants<Text>().Select(t => t.Text));
        }

        /// <summary>
        /// Puts text into the paragraph's first text element and removes the others.
        /// </summary>
        private static void SetText(Paragraph paragraph, string text)
        {
            List<Text> texts = paragraph.Descendants<Text>().ToList();
            if (texts.Count == 0)
            {
                paragraph.AppendChild(new Run(new Text(text) { Space = SpaceProcessingModeValues.Preserve }));
                return;
            }
            texts[0].Text = text;
            texts[0].Space = SpaceProcessingModeValues.Preserve;
            foreach (Text other in texts.Skip(1))
            {
                other.Remove();
            }
        }

        /// <summary>
        /// An inline picture 16 cm wide; a PNG keeps its aspect ratio, any other image is 9 cm high.
        /// </summary>
        private static Drawing MakePicture(MainDocumentPart mainPart, string path)
        {
            ImagePart imagePart = mainPart.AddImagePart(imageTypes[Path.GetExtension(path).ToLowerInvariant()]);
            byte[] bytes = File.ReadAllBytes(path);
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                imagePart.FeedData(stream);
            }
            long width = 5760000;
            long height = 3240000;
            if (bytes.Length > 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G')
            {
                long pixelWidth = (bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19];
                long pixelHeight = (bytes[20] << 24) | (bytes[21] << 16) | (bytes[22] << 8) | bytes[23];
                height = width * pixelHeight / pixelWidth;
            }
            uint id = (uint)mainPart.ImageParts.Count();
            string name = Path.GetFileName(path);
            return new Drawing(
                new DW.Inline(
                    new DW.Extent { Cx = width, Cy = height },
                    new DW.DocProperties { Id = id, Name = name },
                    new A.Graphic(
                        new A.GraphicData(
                            new PIC.Picture(
                                new PIC.NonVisualPictureProperties(
                                    new PIC.NonVisualDrawingProperties { Id = id, Name = name },
                                    new PIC.NonVisualPictureDrawingProperties()),
                                new PIC.BlipFill(
                                    new A.Blip { Embed = mainPart.GetIdOfPart(imagePart) },
                                    new A.Stretch(new A.FillRectangle())),
                                new PIC.ShapeProperties(
                                    new A.Transform2D(
                                        new A.Offset { X = 0, Y = 0 },
                                        new A.Extents { Cx = width, Cy = height }),
                                    new A.PresetGeometry { Preset = A.ShapeTypeValues.Rectangle })))
                        { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
                {
                    DistanceFromTop = 0U,
                    DistanceFromBottom = 0U,
                    DistanceFromLeft = 0U,
                    DistanceFromRight = 0U
                });
        }
    }
}
