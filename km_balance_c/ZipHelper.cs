/*
 * Packs and unpacks archives in four ways. CompressFile and DecomparessFile use SharpZipLib
 * streams directly, UnRarOrZip runs an external Winrar.exe process, and UpFileApi applies an
 * update package. UpFileApi unpacks the package through the native Unzip export of
 * HttpHelper_un.dll and copies the results over an install folder. CompressFile relies on
 * PrepareFileSystementities and GetAllFileSystemEntities to map each file and folder to an entry
 * name relative to its source's parent. DecomparessFile and UpFileApi both leave
 * ICSharpCode.SharpZipLib.dll and Newtonsoft.Json.dll alone when a copy already exists where they
 * check, and UpFileApi moves each file it replaces into a backup folder first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace km_balance_c
{
    public class ZipHelper
    {
        /// <summary>
        /// Chunk size in bytes for every read and write loop in this class.
        /// </summary>
        private static int BufferSize = 0x19000;

        /// <summary>
        /// Native unpacker used only by UpFileApi. A return of 0 is treated as success and anything
        /// else as failure.
        /// </summary>
        [DllImport("HttpHelper_un.dll", EntryPoint = "Unzip", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern int Unzip(string sourceFile, string desFile);

        /// <summary>
        /// Flag values passed to the Win32 MoveFileEx. Only MOVEFILE_REPLACE_EXISTING is used here,
        /// so an existing backup file gets overwritten.
        /// </summary>
        internal enum MoveFileFlags
        {
            MOVEFILE_REPLACE_EXISTING = 1,
            MOVEFILE_COPY_ALLOWED = 2,
            MOVEFILE_DELAY_UNTIL_REBOOT = 4,
            MOVEFILE_WRITE_THROUGH = 8
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);

        /// <summary>
        /// 压缩文件.
        /// </summary>
        /// <param name="sourceList">要压缩的文件或者文件夹列表.</param>
        /// <param name="zipFilePath">Zip压缩文件路径.</param>
        /// <param name="comment">压缩注释.</param>
        /// <param name="password">加密密码.</param>
        /// <param name="compressionLevel">压缩等级.</param>
        /// <returns>返回压缩成功或失败.</returns>
        public static bool CompressFile(
                                        IEnumerable<string> sourceList,
                                        string zipFilePath,
                                        string comment = null,
                                        string password = null,
                                        int compressionLevel = 6,
                                        bool blnCreate = true
                                        )
        {
            bool isSucess = false;

            try
            {
                //如果文件不存在则创建文件夹来存储Zip压缩文件
                string fileZipDicPath = Path.GetDirectoryName(zipFilePath);
                // A zipFilePath with no folder part makes GetDirectoryName return an empty string,
                // on which CreateDirectory throws. Such a path ends in the wrapped exception
                // below.
                if (!Directory.Exists(fileZipDicPath))
                {
                    Directory.CreateDirectory(fileZipDicPath);
                }

                // Keys are absolute paths and values are the names stored in the archive. A key
                // that is not an existing file is written as a folder entry.
                Dictionary<string, string> fileSystementities = PrepareFileSystementities(sourceList);

                // Both branches open the target with create-or-truncate semantics, so an existing
                // archive is replaced either way.
                using (ZipOutputStream stream = new ZipOutputStream(blnCreate ? File.Create(zipFilePath) : File.Open(zipFilePath, FileMode.Create)))
                {
                    // A null password leaves the entries unencrypted. The compression level is
                    // passed straight to the deflater and is 6 by default.
                    stream.Password = password;
                    stream.SetComment(comment ?? "");
                    stream.SetLevel(compressionLevel);
                    foreach (string path in fileSystementities.Keys)
                    {
                        if (File.Exists(path))
                        {
                            FileInfo fileInfo = new FileInfo(path);
                            using (FileStream fileStream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                ZipEntry item = new ZipEntry(fileSystementities[path]);
                                item.DateTime = fileInfo.LastWriteTime;
                                item.Size = fileStream.Length;
                                stream.PutNextEntry(item);
                                int readCount = 0;
                                byte[] buffer = new byte[BufferSize];
                                // Copies in BufferSize chunks and stops after the first read that
                                // returns less than a full buffer. An empty file performs one
                                // zero-length write.
                                do
                                {
                                    readCount = fileStream.Read(buffer, 0, BufferSize);
                                    stream.Write(buffer, 0, readCount);
                                } while (readCount == BufferSize);
                                fileStream.Close();
                            }
                        }
                        else
                        {
                            // The trailing slash marks the entry as a folder, which also keeps
                            // empty folders in the archive.
                            ZipEntry dirEntry = new ZipEntry(fileSystementities[path] + "/");
                            stream.PutNextEntry(dirEntry);
                        }
                    }
                    stream.Flush();
                    // Finish writes the archive's closing directory records before the stream is
                    // closed.
                    stream.Finish();
                    stream.Close();
                }
                isSucess = true;
            }
            catch (Exception ex)
            {
                // Failures are wrapped and rethrown, so the method either returns true or throws.
                throw new Exception("压缩文件失败", ex);
            }

            return isSucess;
        }

        /// <summary>
        /// 压缩文件.
        /// </summary>
        /// <param name="sourceFile">要解压的源文件.</param>
        /// <param name="destinationDirectory">解压后存储的文件夹.</param>
        /// <param name="password">解压密码.</param>
        /// <returns>返回压缩成功或失败</returns>
        public static bool DecomparessFile(
                                           string sourceFile,
                                           string destinationDirectory = null,
                                           string password = null
                                           )
        {
            bool isSuccess = false;

            // A missing source is logged and reported as false without throwing. Unlike
            // CompressFile, this method logs every error and turns it into a false return.
            if (!File.Exists(sourceFile))
            {
                Km_Log.WriteLog(@"要解压的文件不存在" + sourceFile);
                return isSuccess;
            }

            // Without a destination, the archive is unpacked into the folder that holds it.
            if (string.IsNullOrWhiteSpace(destinationDirectory))
            {
                destinationDirectory = Path.GetDirectoryName(sourceFile);
            }

            try
            {
                if (!Directory.Exists(destinationDirectory))
                {
                    Directory.CreateDirectory(destinationDirectory);
                }
                // The root is normalised without a trailing separator and compared against each
                // entry's resolved path.
                string rootPath = Path.GetFullPath(destinationDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                using (ZipInputStream stream = new ZipInputStream(File.Open(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    stream.Password = password;
                    ZipEntry nextEntry = stream.GetNextEntry();
                    while (nextEntry != null)
                    {
                        // An entry whose resolved path falls outside rootPath, such as a name
                        // starting with ..\, is logged and skipped without being extracted.
                        if (!IsInsideDirectory(rootPath, Path.Combine(destinationDirectory, nextEntry.Name)))
                        {
                            Km_Log.WriteLog(@"解压文件路径无效" + nextEntry.Name);
                            nextEntry = stream.GetNextEntry();
                            continue;
                        }
                        if (nextEntry.IsDirectory)
                        {
                            // Parent folders are created for both folder entries and file entries
                            // before any file is written. CreateDirectory does nothing when the
                            // folder already exists.
                            if (!File.Exists(Path.Combine(destinationDirectory, Path.GetDirectoryName(nextEntry.Name))))
                            {
                                Directory.CreateDirectory(Path.Combine(destinationDirectory, Path.GetDirectoryName(nextEntry.Name)));
                            }
                        }
                        else
                        {

                            if (!File.Exists(Path.Combine(destinationDirectory, Path.GetDirectoryName(nextEntry.Name))))
                            {
                                Directory.CreateDirectory(Path.Combine(destinationDirectory, Path.GetDirectoryName(nextEntry.Name)));
                            }
                            string sFileName = Path.GetFileName(nextEntry.Name);
                            // The two library files are skipped when Km_BalanceParm.FileDir
                            // already holds them, regardless of destinationDirectory.
                            if ((sFileName.ToUpper() == "ICSharpCode.SharpZipLib.dll".ToUpper()) && File.Exists(Km_BalanceParm.FileDir + "\\ICSharpCode.SharpZipLib.dll"))
                            {
                                nextEntry = stream.GetNextEntry();
                                continue;
                            }
                            if ((sFileName.ToUpper() == "Newtonsoft.Json.dll".ToUpper()) && File.Exists(Km_BalanceParm.FileDir + "\\Newtonsoft.Json.dll"))
                            {
                                nextEntry = stream.GetNextEntry();
                                continue;
                            }
                            // A name that is empty or only whitespace writes no file.
                            if ((sFileName != string.Empty) && (sFileName.Trim().Length != 0))
                            {
                                FileInfo info = new FileInfo(Path.Combine(destinationDirectory, nextEntry.Name));
                                // info.Create overwrites any existing file. The entry's timestamp
                                // is applied afterwards so the write does not replace it.
                                using (FileStream fileStream = info.Create())
                                {
                                    int readCount = 0;
                                    byte[] buffer = new byte[BufferSize];
                                    do
                                    {
                                        readCount = stream.Read(buffer, 0, BufferSize);
                                        fileStream.Write(buffer, 0, readCount);
                                    } while (readCount == BufferSize);
                                    fileStream.Flush();
                                    fileStream.Close();
                                }
                                info.LastWriteTime = nextEntry.DateTime;
                            }
                        }
                        nextEntry = stream.GetNextEntry();
                    }
                    stream.Close();
                }
                isSuccess = true;
            }
            catch (Exception ex)
            {
                Km_Log.WriteLog(@"文件解压发生错误" + ex);
            }
            return isSuccess;
        }

        // 判断路径是否位于解压目标文件夹内
        private static bool IsInsideDirectory(string rootPath, string targetPath)
        {
            // Both paths are made absolute and compared case-insensitively. Appending the
            // separator keeps a sibling such as C:\out2 from matching the root C:\out.
            string fullTarget = Path.GetFullPath(targetPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return fullTarget.Equals(rootPath, StringComparison.OrdinalIgnoreCase)
                || fullTarget.StartsWith(rootPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 准备文件夹
        /// </summary>
        /// <param name="sourceFileEntityPathList">文件夹路径</param>
        private static Dictionary<string, string> PrepareFileSystementities(IEnumerable<string> sourceFileEntityPathList)
        {
            // Merges the entity maps of all sources. When two sources yield the same absolute
            // path, the first mapping wins.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            string topDirectory = "";
            foreach (string sourceFileEntityPathString in sourceFileEntityPathList)
            {
                string source = sourceFileEntityPathString;
                // A trailing backslash is removed so GetDirectoryName returns the real parent. For
                // D:\data\out\ the parent is D:\data, and the files under it are stored as out\...
                if (source.EndsWith(@"\"))
                {
                    source = source.Remove(source.LastIndexOf(@"\"));
                }
                topDirectory = Path.GetDirectoryName(source) + @"\";
                // For a source directly under a drive root, GetDirectoryName already ends with a
                // backslash, so appending one gives C:\\. This step collapses it back to C:\.
                if (topDirectory.EndsWith(":\\\\"))
                {
                    topDirectory = topDirectory.Replace("\\\\", "\\");
                }
                Dictionary<string, string> allFileSystemEntities = GetAllFileSystemEntities(source, topDirectory);
                foreach (string key in allFileSystemEntities.Keys)
                {
                    if (!dictionary.ContainsKey(key))
                    {
                        dictionary.Add(key, allFileSystemEntities[key]);
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// 获取文件夹
        /// </summary>
        /// <param name="source">文件夹.</param>
        /// <param name="topDirectory">顶级文件夹.</param>
        /// <returns>返回文件夹列表</returns>
        private static Dictionary<string, string> GetAllFileSystemEntities(string source, string topDirectory)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // The source itself is always included, as a file entry or a folder entry. Its name is
            // the path with topDirectory removed.
            dictionary.Add(source, source.Replace(topDirectory, ""));
            if (Directory.Exists(source))
            {
                // Lists every subfolder and file recursively. Each path appears only once in these
                // lists, so Add does not meet a duplicate key within one source.
                string[] directories = Directory.GetDirectories(source, "*.*", SearchOption.AllDirectories);
                foreach (string directory in directories)
                {
                    dictionary.Add(directory, directory.Replace(topDirectory, ""));
                }
                string[] files = Directory.GetFiles(source, "*.*", SearchOption.AllDirectories);
                foreach (string file in files)
                {
                    dictionary.Add(file, file.Replace(topDirectory, ""));
                }
            }
            return dictionary;
        }

        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="UnPath">解压目标路径</param>
        /// <param name="rarPathName">压缩文件全路径名</param>
        /// <param name="IsCover">是否覆盖已存在仍使用</param>
        /// <param name="PassWord">压缩包密码,没有密码则设定为String.Empty</param>
        /// <returns>成功返回true,失败返回false</returns>
        public static bool UnRarOrZip(string UnPath, string rarPathName, bool IsCover, string PassWord)
        {
            // The arguments are built from the inputs. A password adds a -p switch, and IsCover
            // chooses between -o+ and -o- for files that already exist. QuoteSafe strips the
            // quotes from every value before it is inserted.
            if (!Directory.Exists(UnPath))
            {
                Directory.CreateDirectory(UnPath);
            }
            string arguments = "";
            if (!string.IsNullOrEmpty(PassWord) & IsCover)
            {
                arguments = string.Format(" x \"-p{0}\" -o+ \"{1}\" \"{2}\" -y", QuoteSafe(PassWord), QuoteSafe(rarPathName), QuoteSafe(UnPath));
            }
            else if (!string.IsNullOrEmpty(PassWord) && !IsCover)
            {
                arguments = string.Format(" x \"-p{0}\" -o- \"{1}\" \"{2}\" -y", QuoteSafe(PassWord), QuoteSafe(rarPathName), QuoteSafe(UnPath));
            }
            else if (IsCover)
            {
                // The case with no password and overwriting on also passes -t and -ibck, unlike
                // the other three cases.
                arguments = string.Format(" x -t -ibck -o+ -y \"{0}\" \"{1}\" ", QuoteSafe(rarPathName), QuoteSafe(UnPath));
            }
            else
            {
                arguments = string.Format(" x -o- \"{0}\" \"{1}\" -y", QuoteSafe(rarPathName), QuoteSafe(UnPath));
            }

            // Blocks until Winrar.exe exits and maps exit code 0 to true. A failure to start the
            // process, for example when the executable cannot be found, is caught and returns
            // false.
            Process process = new Process();
            try
            {
                ProcessStartInfo start = new ProcessStartInfo();
                start.FileName = "Winrar.exe";
                start.Arguments = arguments;
                start.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo = start;
                process.Start();
                process.WaitForExit();
                if (process.ExitCode == 0)
                {
                    process.Close();
                    return true;
                }
                else
                {
                    process.Close();
                    return false;
                }
            }
            catch
            {
                process.Close();
                return false;
            }
        }

        // 去掉参数中的引号，避免拼接到命令行时改变参数
        private static string QuoteSafe(string value)
        {
            // Null becomes an empty string.
            return value == null ? "" : value.Replace("\"", "");
        }

        /// <summary>
        /// C#升级
        /// </summary>
        /// <param name="sourceFile">升级源文件</param>
        /// <param name="dcomFile">需解压文件</param>
        /// <param name="upFile">升级文件</param>
        /// <returns></returns>
        public static bool UpFileApi(string sourceFile, string dcomFile, string upFile)
        {
            // The result stays true unless unpacking, a backup move or the copy loop fails. The
            // source package is deleted only when it stays true.
            bool isSuccess = true;
            // dcomFile is the scratch folder for unpacking. A plain file with that name is deleted
            // first so the folder can be created.
            if (File.Exists(dcomFile))
            {
                File.Delete(dcomFile);
            }
            // The native unpacker must sit in the current working directory. Otherwise nothing is
            // changed and false is returned.
            if (!File.Exists(@"HttpHelper_un.dll"))
            {
                Km_Log.WriteLog("文件HttpHelper_un.dll不存在！");
                return false;
            }
            DirectoryInfo dir = Directory.CreateDirectory(dcomFile);
            if (!dir.Exists)
            {
                dir.Create();
            }

            // The backup folder is dcomFile with bak appended. CreateDirectory leaves it existing,
            // so the else branch deletes and recreates it and it always starts empty.
            string destPath = dcomFile + @"bak";
            dir = Directory.CreateDirectory(destPath);
            if (!dir.Exists)
            {
                dir.Create();
            }
            else
            {
                dir.Delete(true);
                dir.Create();
            }

            // Any exception during unpacking or copying stops the remaining files, is logged, and
            // makes the result false. Files already copied stay in place.
            try
            {
                // The scratch folder is passed to the native call with a trailing backslash
                // appended.
                int ret = Unzip(sourceFile, dcomFile + @"\");
                if (ret == 0)
                {
                    DirectoryInfo unpackDir = new DirectoryInfo(dcomFile);
                    foreach (FileInfo file in unpackDir.GetFiles("*", SearchOption.AllDirectories))
                    {
                        string fileName = file.Name;
                        string copyfiles = upFile + @"\" + fileName;
                        string backfiles = destPath + @"\" + fileName;
                        string sourcfiles = dcomFile + @"\" + fileName;

                        string fileFullNames = file.FullName;

                        if (sourcfiles != fileFullNames)
                        {
                            string rootFilePath = fileFullNames.Substring(0, fileFullNames.LastIndexOf(fileName));
                            int rootDcomLen = dcomFile.Length;
                            string pathFile = rootFilePath.Substring(rootDcomLen, rootFilePath.Length - rootDcomLen);
                            copyfiles = upFile + pathFile + fileName;
                            backfiles = destPath + pathFile + fileName;
                            sourcfiles = fileFullNames;
                            dir = Directory.CreateDirectory(upFile + pathFile);//若文件或文件夹不存在，则创建
                            if (!dir.Exists)
                            {
                                dir.Create();
                            }
                            dir = Directory.CreateDirectory(destPath + pathFile);//若文件或文件夹不存在，则创建
                            if (!dir.Exists)
                            {
                                dir.Create();
                            }
                        }
                        bool canCopy = true;
                        // A file is copied when its target does not exist yet, or when it is not
                        // one of the two library files. So those two libraries are installed only
                        // where missing and are never replaced.
                        if (!File.Exists(copyfiles) || (!(fileName.ToUpper() == "ICSharpCode.SharpZipLib.dll".ToUpper()) && !(fileName.ToUpper() == "Newtonsoft.Json.dll".ToUpper())))
                        {
                            if (File.Exists(copyfiles))
                            {
                                // An existing target is first moved into the backup folder,
                                // replacing any older backup. If the move fails, the file is
                                // logged and left in place and the update reports false, but the
                                // other files still go ahead.
                                canCopy = MoveFileEx(copyfiles, backfiles, MoveFileFlags.MOVEFILE_REPLACE_EXISTING);
                            }
                            if (canCopy)
                            {
                                File.Copy(sourcfiles, copyfiles, true);
                            }
                            else
                            {
                                isSuccess = false;
                                Km_Log.WriteLog("文件更新异常:" + copyfiles);
                            }
                        }
                    }
                    // The package is removed only after a fully successful update.
                    if (File.Exists(sourceFile) & isSuccess)
                    {
                        File.Delete(sourceFile);
                    }
                }
                else
                {
                    isSuccess = false;
                    Km_Log.WriteLog("解压失败!");
                }
            }
            catch (Exception err)
            {
                isSuccess = false;
                Km_Log.WriteLog("下载异常" + err.Message);
            }
            try
            {
                // The scratch folder is removed on every path. Failures here are ignored so they
                // cannot change the result.
                dir = Directory.CreateDirectory(dcomFile);
                if (dir.Exists)
                {
                    dir.Delete(true);
                }
            }
            catch (Exception)
            {
            }
            return isSuccess;
        }
    }
}
