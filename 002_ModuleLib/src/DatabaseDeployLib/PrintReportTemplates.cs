/*
 * Loads print report templates from locale folders beside the assembly into the database and
 * refreshes them later. ImportFromFiles creates a PrintReportTemplate row for each .rep or .html
 * file whose name is not yet taken. It stores that file and its companions as tDocument rows.
 * UpdateSystemTemplatesFromFiles replaces the documents of templates last modified by a system
 * person with the current files. Whenever an .htm, .html or .rep file is stored, its content is
 * parsed for page size, margins and template type, and those settings are written back onto the
 * template row. UpdatePrintReportTemplateTypeIds separately fills missing type ids from stored
 * documents, and a static list gathers changed file paths for callers.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Mimerex.API.AM;
using Mimerex.API.AM.Model.Print;
using Mimerex.API.Common.Model.Database;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using PrintReportTemplate = Mimerex.API.Common.Model.Database.PrintReportTemplate;

namespace DatabaseDeployLib
{
    class PrintReportTemplates
    {
        /// <summary>
        /// Process-wide list shared by every caller; backslashes are turned into forward slashes,
        /// so "a\b.rep" and "a/b.rep" are stored as the same string.
        /// </summary>
        private static List<string> GitChangedFiles = new List<string>();
        public static bool GenerateZip = false;

        public static void AddGitChangedFile(string file)
        {
            GitChangedFiles.Add(file.Replace('\\', '/'));
        }

        /// <summary>
        /// Returns the live list itself, so callers see later additions and can modify it.
        /// </summary>
        public static List<string> GetGitChangedFiles()
        {
            return GitChangedFiles;
        }

        public static void ImportFromFiles(int localeId, SqlConnection con)
        {
            string subFolder = GetSubfolder(localeId);

            // Reports are imported before standalone HTML templates. An .html file sharing a .rep
            // file's name is skipped, because CreateNewPrintTemplate refuses a name that already
            // exists.
            string[] repFiles = Directory.GetFiles(subFolder, "*.rep");
            ImportFiles(con, subFolder, repFiles, true);

            string[] htmFiles = Directory.GetFiles(subFolder, "*.html");
            ImportFiles(con, subFolder, htmFiles, false);
        }

        private static void ImportFiles(SqlConnection con, string subFolder, string[] files, bool isRep)
        {
            foreach (var file in files)
            {
                var name = Path.GetFileNameWithoutExtension(file);
                // Null means the name already exists or there is no system person to own the row,
                // and the file is then left out.
                var id = CreateNewPrintTemplate(con, name);
                if (id != null)
                {
                    var template = new PrintReportTemplate { id = id.Value };
                    if (isRep)
                    {
                        // A report is a set: Foo.rep needs Foo.htm and Foo.xsl beside it, plus the
                        // folder's style.css. AddFileToPrintTemplate opens each file with
                        // FileMode.Open, so it throws if any of them is missing.
                        var exts = new string[] { ".rep", ".htm", ".xsl" };
                        foreach (var ext in exts)
                        {
                            AddFileToPrintTemplate(con, template, file.Replace(".rep", ext));
                        }
                        AddFileToPrintTemplate(con, template, Path.Combine(subFolder, "style.css"));
                    }
                    else
                    {
                        AddFileToPrintTemplate(con, template, file);
                    }

                    // The type is set by LoadTemplateType while the .htm or .html file is stored.
                    // Tag templates get no logo, and all other templates also need logo.png in the
                    // folder.
                    if (template.PrintReportTemplateTypeId != (int)PrintReportTemplateType.Tag)
                    {
                        AddFileToPrintTemplate(con, template, Path.Combine(subFolder, "logo.png"));
                    }
                }
            }
        }

        private static string GetSubfolder(int localeId)
        {
            string subFolder = null;
            // Any locale id outside the five mapped ones throws rather than falling back to a
            // default folder.
            switch (localeId)
            {
                case 1029:
                    subFolder = "Csy";
                    break;
                case 1033:
                    subFolder = "Enu";
                    break;
                case 1031:
                    subFolder = "Deu";
                    break;
                case 1045:
                    subFolder = "Plk";
                    break;
                case 1051:
                    subFolder = "Sky";
                    break;
                default:
                    throw new Exception($"Unknown localeId: {localeId}.");
            }
            // The folder is resolved against the executing assembly's directory, not the working
            // directory, e.g. 1033 gives <assembly dir>/PrintReportTemplates/Enu.
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "PrintReportTemplates",
                subFolder);
        }

        public static void UpdateSystemTemplatesFromFiles(int localeId, SqlConnection con)
        {
            // Only templates whose LastModifiedByPersonId is a system person are refreshed. Their
            // ids are fully read into a dictionary first, so the loop can issue commands on the
            // same connection.
            var templates = GetTemplatesModifiedBySystem(con);
            var subFolder = GetSubfolder(localeId);
            foreach (var id in templates.Keys)
            {
                var template = new PrintReportTemplate { id = id };
                bool modified = false;
                string name = templates[id];
                // An .html file with the template's name marks an HTML template; otherwise the
                // template is treated as a report set. Each file is replaced only if it exists, so
                // a missing file leaves the stored copy in place.
                if (!File.Exists(Path.Combine(subFolder, name + ".html")))
                {
                    var exts = new string[] { ".rep", ".htm", ".xsl" };
                    foreach (var ext in exts)
                    {
                        modified |= ReplaceFileInTemplate(con, template, Path.Combine(subFolder, name + ext));
                    }
                    modified |= ReplaceFileInTemplate(con, template, Path.Combine(subFolder, "style.css"));
                    modified |= ReplaceFileInTemplate(con, template, Path.Combine(subFolder, "logo.png"));
                }
                else
                {
                    modified |= ReplaceFileInTemplate(con, template, Path.Combine(subFolder, name + ".html"));
                    // The type was just read from the HTML file replaced above, which this branch
                    // guarantees exists.
                    if (template.PrintReportTemplateTypeId != (int)PrintReportTemplateType.Tag)
                    {
                        modified |= ReplaceFileInTemplate(con, template, Path.Combine(subFolder, "logo.png"));
                    }
                }

                // LastModified is bumped only when at least one file was replaced. The modifier
                // stays the system person, so the template is picked up again on the next run.
                if (modified)
                {
                    UpdateTemplateDateModified(con, id);
                }
            }
        }

        private static void UpdateTemplateDateModified(SqlConnection con, int id)
        {
            const string sql = "update PrintReportTemplate set LastModified=getutcdate() where id=@id";
            con.Execute(sql, new { id });
        }

        private static bool ReplaceFileInTemplate(SqlConnection con, PrintReportTemplate template, string file)
        {
            // A missing file means no database change and a false result. Otherwise every stored
            // document with the same extension is deleted before the new one is inserted.
            if (!File.Exists(file)) { return false; }

            var ext = Path.GetExtension(file);
            RemoveFilesFromTemplate(con, template.id, ext);
            AddFileToPrintTemplate(con, template, file);
            return true;
        }

        private static void RemoveFilesFromTemplate(SqlConnection con, int id, string extWithDot)
        {
            // The template's document ids are staged in temp table #t, which is first dropped if a
            // copy already exists on this connection. Only those documents whose lowercased name
            // ends with the extension are then deleted.
            const string sql = @"
                    if object_id('tempdb..#t') is not null
	                    drop table #t

                    create table #t (iDocumentId int primary key)

                    insert #t (iDocumentId)
                    SELECT iDocumentId
                    FROM tDocument
                    WHERE PrintReportTemplateId=@id

                    delete d
                    from tDocument d
                    join #t on #t.iDocumentId = d.iDocumentId
                    where lower(d.sDocument) like @ext";

            // This is a suffix match: ".PNG" becomes "%.png". Since LIKE anchors the end, ".htm"
            // does not match "x.html".
            con.Execute(sql, new { id, ext = "%" + extWithDot.ToLower() });
        }

        private static void AddFileToPrintTemplate(SqlConnection con, PrintReportTemplate template, string file)
        {
            // The raw bytes are what gets stored; the decoding below only feeds the settings
            // parsers.
            byte[] data;
            using (var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                using (var reader = new BinaryReader(fileStream))
                {
                    data = reader.ReadBytes((int)fileStream.Length);
                }
            }
            // Without a BOM the fallback is ASCII, so bytes above 0x7F decode as '?' in the text
            // handed to the parsers.
            var encoding = GetEncodingFromBOM(data);
            string dataString = encoding.GetString(data);

            string name = Path.GetFileNameWithoutExtension(file);
            string ext = Path.GetExtension(file).ToLower();
            string type = null;
            // Only HTML and .rep files update template settings. For HTML the type is loaded
            // before UpdateTemplateSettingsInDb, so the barcode fields are written too. An
            // extension not listed here stores a null content type.
            switch (ext)
            {
                case ".htm":
                case ".html":
                    type = "text/html";
                    LoadPageSettings(dataString, false, template);
                    LoadTemplateType(con, file, dataString, template);
                    UpdateTemplateSettingsInDb(con, template);
                    break;
                case ".rep":
                    type = "application/octet-stream";
                    LoadPageSettings(dataString, true, template);
                    UpdateTemplateSettingsInDb(con, template);
                    break;
                case ".xsl":
                    type = "text/xml";
                    break;
                case ".css":
                    type = "text/css";
                    break;
                case ".png":
                    type = "image/png";
                    break;
            }

            var parameters = new DynamicParameters();
            // The stored name keeps the lowercased extension, so Logo.PNG is saved as Logo.png.
            parameters.Add("name", name + ext, DbType.String, direction: ParameterDirection.Input, size: 255);
            parameters.Add("type", type, DbType.String, direction: ParameterDirection.Input, size: 255);
            parameters.Add("data", data, DbType.Binary, direction: ParameterDirection.Input, size: data.Length);
            parameters.Add("id", template.id, DbType.Int32, direction: ParameterDirection.Input);
            const string sql = "insert tDocument (sDocument,sDocumentContentType,oDocument,PrintReportTemplateId) values (@name,@type,@data,@id)";
            con.Execute(sql, parameters);
        }

        public static Encoding GetEncodingFromBOM(byte[] data)
        {
            // UTF-8 BOM: EF BB BF
            if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
                return Encoding.UTF8;

            // UTF-16 / UTF-32 BOM
            if (data.Length >= 2)
            {
                // FF FE also begins the UTF-32 LE mark, so it counts as UTF-16 LE only when not
                // followed by 00 00. FF FE 41 00 gives UTF-16 LE, while FF FE 00 00 falls through
                // to the UTF-32 LE check below.
                if (data[0] == 0xFF && data[1] == 0xFE && !(data.Length >= 4 && data[2] == 0x00 && data[3] == 0x00))
                    return Encoding.Unicode; // UTF-16 LE

                if (data[0] == 0xFE && data[1] == 0xFF)
                    return Encoding.BigEndianUnicode; // UTF-16 BE
            }

            if (data.Length >= 4)
            {
                if (data[0] == 0xFF && data[1] == 0xFE && data[2] == 0x00 && data[3] == 0x00)
                    return Encoding.UTF32; // UTF-32 LE

                if (data[0] == 0x00 && data[1] == 0x00 && data[2] == 0xFE && data[3] == 0xFF)
                    return new UTF32Encoding(bigEndian: true, byteOrderMark: true); // UTF-32 BE
            }

            return Encoding.ASCII;
        }

        private static void LoadTemplateType(SqlConnection con, string file, string data, PrintReportTemplate template)
        {
            template.PrintReportTemplateTypeId = Mimerex.API.AM.PrintReportTemplate.GetPrintReportTemplateTypeIdFromHtml(data);
            if (template.PrintReportTemplateTypeId == (int) PrintReportTemplateType.Tag)
            {
                // "qr" is matched anywhere in the full path, ignoring case, so Tag_QR.html gets a
                // 2D code. Other tag templates get a 1D code sourced from the kind with code
                // cSerialNoAmodp.
                if (file.Contains("qr", StringComparison.OrdinalIgnoreCase))
                {
                    template.AssetCodeTypeId = (byte) AmodpPrintReportTemplateBarcodeType.CB2D;
                }
                else
                {
                    template.AssetCodeTypeId = (byte) AmodpPrintReportTemplateBarcodeType.CB1D;
                    template.BarcodeSourcePropKindId = GetKindId(con, (int)AmodpKindType.cSerialNoAmodp);
                }
            }
        }

        private static int GetKindId(SqlConnection con, int kindCode)
        {
            const string getKindIdSql = "select intKindId from tblKind where intKindCode=@kindCode";
            var kindIdParams = new DynamicParameters();
            kindIdParams.Add("kindCode", kindCode, DbType.Int32);
            // Throws when no tblKind row has the code, because the null result cannot be cast to
            // int.
            return (int)con.ExecuteScalar(getKindIdSql, kindIdParams);
        }

        private static void LoadPageSettings(string data, bool isRep, PrintReportTemplate template)
        {
            PrintPageSettings settings = new PrintPageSettings();
            bool loaded;
            if (isRep)
            {
                loaded = settings.LoadFromREP(data);
            }
            else
            {
                loaded = settings.LoadFromHTML(data);
            }

            // On a failed parse the template keeps its current values, and
            // UpdateTemplateSettingsInDb still writes them.
            if (loaded)
            {
                template.WidthMm = settings.WidthMm;
                template.HeightMm = settings.HeightMm;
                template.MarginTopMm = settings.MarginTop;
                template.MarginLeftMm = settings.MarginLeft;
                template.MarginRightMm = settings.MarginRight;
                template.MarginBottomMm = settings.MarginBottom;

                // Page numbers and orientation come only from .rep files; landscape is stored as
                // true and any other orientation as false.
                if (isRep)
                {
                    template.ShowPageNumbers = settings.ShowPageNumbers;
                    template.PageOrientation = settings.PageOrientation == PrintPageOrientation.Landscape;
                }
            }
        }

        private static void UpdateTemplateSettingsInDb(SqlConnection con, PrintReportTemplate template)
        {
            // Every column is written from the in-memory object, so values not loaded in this run
            // are written as the object holds them.
            const string sql = @"update PrintReportTemplate
set WidthMm=@width, 
	HeightMm=@height,
	MarginLeftMm=@marginLeft,
	MarginRightMm=@marginRight,
	MarginTopMm=@marginTop,
	MarginBottomMm=@marginBottom,
    ShowPageNumbers=@showpgnumbers,
    PageOrientation=@orientation,
    AssetCodeTypeId=@assetcodetypeid,
    BarcodeSourcePropKindId=@barcodekindid
where id=@id";

            var parameters = new DynamicParameters();
            parameters.Add("width", template.WidthMm, DbType.Int32);
            parameters.Add("height", template.HeightMm, DbType.Int32);
            parameters.Add("marginLeft", template.MarginLeftMm, DbType.Int32);
            parameters.Add("marginRight", template.MarginRightMm, DbType.Int32);
            parameters.Add("marginTop", template.MarginTopMm, DbType.Int32);
            parameters.Add("marginBottom", template.MarginBottomMm, DbType.Int32);
            parameters.Add("showpgnumbers", template.ShowPageNumbers, DbType.Boolean);
            parameters.Add("orientation", template.PageOrientation, DbType.Boolean);
            parameters.Add("assetcodetypeid", template.AssetCodeTypeId, DbType.Int16);
            parameters.Add("barcodekindid", template.BarcodeSourcePropKindId, DbType.Int32);
            parameters.Add("id", template.id, DbType.Int32);

            con.Execute(sql, parameters);
        }

        private static int? CreateNewPrintTemplate(SqlConnection con, string name)
        {
            var parameters = new { name };
            // A row is inserted only when no template has this name, with LastModifiedByPersonId
            // taken from the system person. When nothing is inserted, ExecuteScalar returns null.
            const string sql = @"insert PrintReportTemplate (Name,LastModified,LastModifiedByPersonId) output inserted.id
select @name, getutcdate(), iPersonId 
from tPerson
where bPersonSystem=1
    and not exists(select top 1 1 from PrintReportTemplate where Name = @name)";

            return con.ExecuteScalar<int?>(sql, parameters);
        }

        private static Dictionary<int, string> GetTemplatesModifiedBySystem(SqlConnection con)
        {
            const string sql = @"select prt.id, prt.Name 
from PrintReportTemplate prt 
    join tPerson p on p.iPersonId=prt.LastModifiedByPersonId
where p.bPersonSystem=1";

            var rows = con.Query<(int id, string name)>(sql, buffered: true);
            var templates = new Dictionary<int, string>();
            foreach (var (id, name) in rows)
            {
                // Indexer assignment means a repeated id keeps the last name read instead of
                // throwing.
                templates[id] = name;
            }

            return templates;
        }

        public static void UpdatePrintReportTemplateTypeIds(SqlConnection con)
        {
            string query = "SELECT id FROM PrintReportTemplate WHERE PrintReportTemplateTypeId IS NULL";
            // Only templates without a type are visited. A stored .rep document is tried first,
            // and the HTML document is consulted only when there is no report or it yields no
            // type.
            foreach (int id in con.Query<int>(query))
            {
                int? tmplTypeId = null;
                query = "SELECT oDocument FROM tDocument WHERE PrintReportTemplateId = @id AND LOWER(sDocument) LIKE '%.rep'";
                var data = con.QueryFirstOrDefault<byte[]>(query, new { id });
                if (data != null)
                {
                    using (var stream = new MemoryStream(data))
                    {
                        // StreamReader defaults to UTF-8 and honours a BOM if one is present.
                        string fileContent = new StreamReader(stream).ReadToEnd();
                        tmplTypeId = Mimerex.API.AM.PrintReportTemplate.GetPrintReportTemplateTypeId(fileContent, false, true);
                    }
                }
                
                if (tmplTypeId == null)
                {
                    query = "SELECT oDocument FROM tDocument WHERE PrintReportTemplateId = @id AND (LOWER(sDocument) LIKE '%.htm' OR LOWER(sDocument) LIKE '%.html')";
                    data = con.QueryFirstOrDefault<byte[]>(query, new { id });
                    if (data != null)
                    {
                        using (var stream = new MemoryStream(data))
                        {
                            string fileContent = new StreamReader(stream).ReadToEnd();
                            tmplTypeId = Mimerex.API.AM.PrintReportTemplate.GetPrintReportTemplateTypeId(fileContent, true, false);
                        }
                    }
                }
                // Templates whose documents yield no type keep a null type id and are tried again
                // on the next call.
                if (tmplTypeId != null)
                {
                    query = "UPDATE PrintReportTemplate SET PrintReportTemplateTypeId = @typeId WHERE id = @id";
                    con.Execute(query, new { typeId = tmplTypeId, id });
                }
            }
        }
    }
}
