/*
 * Reads and writes rule files and plain text files with the platform's stream reader and writer. A
 * rule file holds one pair per line, with key and value joined by the literal marker
 * [:Key:Value:]. Pairs are written from a DataTable's key and value columns and read back into a
 * dictionary. The read and write methods catch and log their own exceptions, so callers get an
 * empty or partial result or false rather than an error. The text methods also stop at a fixed
 * size limit.
 */
using CalraNor.Common.Log;
using CalraNor.Common.Utils;
using CalraNor.Views.Items;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;

namespace EvraFen.Views.Panels.Network.Tools
{
    public class FileUtil
    {
        public static void WriteConfigFile(string path, DataTable dt)
        {
            WriteFile(dt, path);
        }

        public static Dictionary<string, string> ReadConfigFile(String path)
        {
            return ReadFile(path);
        }

        public static bool ExistConfigFile(string path)
        {
            return File.Exists(path);
        }

        private static void WriteFile(DataTable dt, string fileName)
        {
            try
            {
                // A null or empty table writes nothing, so an existing file at the path is left as
                // it was.
                if (dt == null || dt.Rows.Count < 1)
                {
                    return;
                }
                // The false argument overwrites any existing file rather than appending.
                using (StreamWriter w = new StreamWriter(fileName, false))
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // For example, key a and value b become the line a[:Key:Value:]b.
                        w.WriteLine(row["key"]?.ToString() + "[:Key:Value:]" + row["value"]?.ToString());
                    }
                    w.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(WriteFile), "Write " + fileName + " error: " + ex.Message);
            }
        }

        private static Dictionary<string, string> ReadFile(string fileName)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                using (StreamReader r = new StreamReader(fileName))
                {
                    while (!r.EndOfStream)
                    {
                        string line = r.ReadLine();
                        if (line == null)
                        {
                            continue;
                        }
                        // The split is case-insensitive, so [:key:value:] also separates. A line
                        // without the marker yields one part, stored under the key *; with more
                        // than one marker, parts past the second are dropped.
                        string[] ss = Regex.Split(line, "\\[:Key:Value:\\]", RegexOptions.IgnoreCase);
                        if (ss.Length < 1)
                        {
                            continue;
                        }
                        if (ss.Length < 2)
                        {
                            // Dictionary.Add throws on a repeated key, including a second
                            // marker-less line. The catch below then logs the error, and the pairs
                            // read so far are returned.
                            result.Add("*", ss[0]);
                        }
                        else
                        {
                            result.Add(ss[0], ss[1]);
                        }
                    }
                    r.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ReadFile), "Read " + fileName + " error: " + ex.Message);
            }
            return result;
        }

        public static string ReadText(String fileName)
        {
            String result = "";
            try
            {
                using (StreamReader r = new StreamReader(fileName))
                {
                    while (!r.EndOfStream)
                    {
                        // Lines are rejoined with CRLF whatever the file used, and a final CRLF is
                        // added.
                        result += r.ReadLine() + "\r\n";
                        // The limit is 10 × 1024 × 1024 = 10,485,760 characters, checked after
                        // each line. Past it, the user is prompted and an empty string is
                        // returned, not the part already read.
                        if (result.Length > 1024 * 1024 * 10)
                        {
                            r.Close();
                            DialogTools.ShowPromptDialog("文件过大");
                            return "";
                        }
                    }
                    r.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ReadText), "Read " + fileName + " error: " + ex.Message);
            }
            // After a read error, the text read up to that point is returned.
            return result;
        }

        public static bool SaveText(String fileName, String data)
        {
            try
            {
                // Empty data, and data over the same 10,485,760-character limit, are not written
                // and return false.
                if (data.IsNull())
                {
                    return false;
                }
                if(data.Length > 1024 * 1024 * 10)
                {
                    DialogTools.ShowPromptDialog("数据量过大");
                    return false;
                }
                using (StreamWriter w = new StreamWriter(fileName, false))
                {
                    // WriteLine adds a line break after the data, so the file ends with one more
                    // line break than the string.
                    w.WriteLine(data);
                    w.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(SaveText), "Write " + fileName + " error: " + ex.Message);
                return false;
            }
        }

    }
}
