/*
 * Wraps a path string and sends each file-system operation to one of two backends, chosen once in
 * the constructor: a System.IO.FileInfo for ordinary paths, or an LFileInfo when the full path is
 * longer than MAX_PATH. Most members check lfile and file in turn and fall back to an empty, false
 * or default result when neither is set. Construction errors do not throw; they are kept in
 * pending and thrown later by CreateNewFile or GetCanonicalPath. Timestamps are passed in and out
 * as longs through DateConverter, and directory listings are reduced to bare entry names.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace nsoftware.core.j2cs {
	internal class JavaFile
	{
		#region fields
		
		/// <summary>
		/// Limit compared with the full path length in IsFilePathTooLong; a full path of 248
		/// characters or more is handled by LFileInfo.
		/// </summary>
		internal const int MAX_PATH = 247;
	
		#endregion

		#region private vars
		
		/// <summary>
		/// Holds the error from construction so it can be thrown later, when a caller needs a real
		/// file.
		/// </summary>
		private FileNotFoundException pending;

		private System.IO.FileInfo file;
		
		private LFileInfo lfile;
		
		private String path;

		#endregion

		#region constructors
		
		internal JavaFile(String path)
		{
			
				
			this.path = path;
			

			// With an empty path no backend is set, so Exists returns false, GetName returns ""
			// and GetCanonicalPath throws pending.
			if (path.Equals("")) {
				
				file = null;

				pending = new FileNotFoundException("File path is empty.");
					
					
				return;
				
			}

			// Exceptions from building either backend, such as invalid path characters, are caught
			// and kept in pending rather than thrown.
			try {

				if (IsFilePathTooLong(path)) {

					// use longfileinfo because path is too long for system.io.fileinfo
					lfile = new LFileInfo(path);
				}

				else {

					file = new System.IO.FileInfo(path);

				}			

			}
			
			catch (Exception ex) {

				file = null;
		
				pending = new FileNotFoundException("File " + path + " not found. Error: " + ex.Message); 
				
			}

		}


		/// <summary>
		/// Returns true when the resolved path is longer than 247 characters or when GetFullPath
		/// throws PathTooLongException; any other exception from GetFullPath propagates to the
		/// caller.
		/// </summary>
		public static bool IsFilePathTooLong(String path) {
			
			try
			{
				if (System.IO.Path.GetFullPath(path).Length > MAX_PATH)
				{
					return true;
				}

				return false;
			}

			catch (PathTooLongException)
			{

				return true;

			}
				
		}

		internal JavaFile(String parent, String child) : this(GetRelativePath(parent, child)) {	}

		
		/// <summary>
		/// When both parts are empty, returns "" so the constructor takes its empty-path branch;
		/// otherwise Path.Combine joins them, e.g. "C:\\a" and "b.txt" give "C:\\a\\b.txt", and a
		/// rooted child replaces the parent.
		/// </summary>
		private static string GetRelativePath(string parent, String child)
		{			
			
			if (parent.Equals("") && child.Equals("")){

				return "";
				
			}
			
			else {

				return System.IO.Path.Combine(parent,child);	
				
			}			
						
		}

		#endregion

		#region methods

		public void SetFileAttributes(System.IO.FileAttributes attributes) {

			if (lfile != null) lfile.Attributes = attributes;

			else if (file != null) file.Attributes = attributes;

		}

		public System.IO.FileAttributes GetFileAttributes() {

			if (lfile != null) return lfile.Attributes;

			if (file != null) return file.Attributes;

			// Returned when neither backend is set.
			return System.IO.FileAttributes.Normal;

		}
		
		/// <summary>
		/// Reads only the FileInfo backend, so long paths get "" and GetParentFile then yields an
		/// empty-path JavaFile.
		/// </summary>
		internal String GetParent()
		{
			if (file != null)
				return file.DirectoryName;			
			else
				return "";
		}
		
		internal JavaFile GetParentFile()
		{
			return new JavaFile(GetParent());
		}
		
		internal String GetName()
		{
			if (file != null)
				return file.Name;
			else if (lfile != null)
				return lfile.Name;
			else
				return "";
		}

		internal String GetPath()
		{
			return path;
		}
		
		public String ToString()
		{
			if (file != null)
				return file.FullName;
			else if (lfile != null)
				return lfile.FullName;
			else
				return "";
		}
		
		internal Boolean Exists()
		{
			
			// FileInfo.Exists is false for directories, so the directory check is needed for
			// directories to count as existing.
			if (file != null)
				return file.Exists || this.IsDirectory();

			else if (lfile != null)
				return lfile.Exists;
			else
				return false;

		}
		
		internal Boolean Delete()
		{
			
			try {
				
				if (lfile != null) {

					lfile.Delete();

					return !lfile.Exists;

				}
				
				else {
					
					// Directories must go through Directory.Delete, which fails on a non-empty
					// directory; that exception is caught below and gives false.
					if (this.IsDirectory())
						Directory.Delete(file.FullName);
					else
						file.Delete();
						
					// FileInfo caches its state, so it is refreshed before Exists is read to
					// reflect the deletion.
					file.Refresh();

					return !file.Exists;
					
				}
								
			}
			
			catch (Exception) {
				
				return false;
			}
			
				
		}
		
		/// <summary>
		/// Returns 0 on any exception, which covers directories, missing files and the case where
		/// no backend is set.
		/// </summary>
		internal long Length
		{
			get
			{
				try
				{
					if (lfile != null)
						return lfile.Length;
					else
						return file.Length;
				}
				catch (Exception)
				{
					return 0L;
				}
			}
		}
		
		/// <summary>
		/// Converts .NET ticks to the long form produced by DateConverter.ToJavaFormat;
		/// SetLastModified turns that long back into ticks with ToCSFormat.
		/// </summary>
		internal long LastModified()
		{
			if (lfile != null)

				return DateConverter.ToJavaFormat(lfile.LastWriteTime.Ticks);
			else				
				return DateConverter.ToJavaFormat(file.LastWriteTime.Ticks);
		}

		internal long LastAccessed()
		{

			if (lfile != null)

				return DateConverter.ToJavaFormat(lfile.LastAccessTime.Ticks);
			else				
				return DateConverter.ToJavaFormat(file.LastAccessTime.Ticks);
		}

		internal long CreationTime()
		{

			if (lfile != null)

				return DateConverter.ToJavaFormat(lfile.CreationTime.Ticks);
			else				
				return DateConverter.ToJavaFormat(file.CreationTime.Ticks);

		}
		
		/// <summary>
		/// Directories need a DirectoryInfo to set the time; only IOException is caught, so other
		/// exceptions reach the caller.
		/// </summary>
		internal bool SetLastModified(long value)
		{
			
			try
			{
							
				if (lfile != null) {

					lfile.LastWriteTime = new DateTime(DateConverter.ToCSFormat(value));

					return true;

				}

				if (this.IsDirectory())
					(new System.IO.DirectoryInfo(file.FullName)).LastWriteTime = new DateTime(DateConverter.ToCSFormat(value));
				else
					file.LastWriteTime = new DateTime(DateConverter.ToCSFormat(value));

				return true;
			}

			catch (System.IO.IOException)
			{
				
				return false;
				
			}			
			

		}

		internal bool SetLastAccessed(long value)
		{
			
			try
			{
							
				if (lfile != null) {

					lfile.LastAccessTime = new DateTime(DateConverter.ToCSFormat(value));

					return true;

				}

				if (this.IsDirectory())
					(new System.IO.DirectoryInfo(file.FullName)).LastAccessTime = new DateTime(DateConverter.ToCSFormat(value));
				else
					file.LastAccessTime = new DateTime(DateConverter.ToCSFormat(value));

				return true;
			}

			catch (System.IO.IOException)
			{
				
				return false;
				
			}			
			

		}

		internal bool SetCreationTime(long value)
		{
			
			try
			{
							
				if (lfile != null) {

					lfile.CreationTime = new DateTime(DateConverter.ToCSFormat(value));

					return true;

				}

				if (this.IsDirectory())
					(new System.IO.DirectoryInfo(file.FullName)).CreationTime = new DateTime(DateConverter.ToCSFormat(value));
				else
					file.CreationTime = new DateTime(DateConverter.ToCSFormat(value));

				return true;
			}

			catch (System.IO.IOException)
			{
				
				return false;
				
			}			
			

		}

		private static string GetTempFileName()
		{

			return System.IO.Path.GetTempFileName();

		}

		/// <summary>
		/// Both arguments are ignored; Path.GetTempFileName creates an empty file in the temp
		/// folder, so the returned file already exists.
		/// </summary>
		internal static JavaFile CreateTempFile(String ignoredPrefix, String ignoredSuffix)
		{
			
			return new JavaFile(GetTempFileName());	
							
		}
		
		/// <summary>
		/// Builds only a path from the folder's canonical path plus a random name, adding a
		/// separator if missing; no file is created.
		/// </summary>
		internal static JavaFile CreateTempFile(String ignoredPrefix, String ignoredSuffix, JavaFile folder)
		{
			
			String path;

			path = folder.GetCanonicalPath();
			
			if (!path.EndsWith(new String(System.IO.Path.DirectorySeparatorChar,1), StringComparison.Ordinal))
				path += System.IO.Path.DirectorySeparatorChar;
			
			path += GetRandomFileName();
			
			return new JavaFile(path);				
						
		}

		private static string GetRandomFileName() {

			return System.IO.Path.GetRandomFileName();
			
		}

		internal static JavaFile CreateTempFile()
		{
			return new JavaFile(GetTempFileName());
		}
		
		/// <summary>
		/// A null or empty directory creates a real temp file; otherwise only a random name inside
		/// the directory is built, with nothing created.
		/// </summary>
		internal static JavaFile CreateTempFile(String directory)
		{
			String fileName = null;

			if (String.IsNullOrEmpty(directory)) {
				fileName = System.IO.Path.GetTempFileName();
			} else {
				fileName = System.IO.Path.Combine(directory, System.IO.Path.GetRandomFileName());
			}

			return new JavaFile(fileName);
			
		}
		
		public static String separator
		{
			get
			{
				return (System.IO.Path.DirectorySeparatorChar).ToString() ?? "";
			}			
		}
		
		internal Boolean CreateNewFile()
		{
			
			// Throws the error saved during construction; long paths reach the lfile branch
			// because pending is unset for them.
			if( (file == null) && (pending != null) )
				throw pending;

			if (lfile != null) {

				if (lfile.Exists)
					return false;

				System.IO.FileStream lstream = lfile.OpenFile("rw");

				lstream.Close();

				return true;

			}
			
			if (file.Exists)
				return false;
			
			try
			{

				// CreateNew fails if the file already exists; the catch refreshes to tell an
				// existing file (return false) from any other IO error (rethrown).
				System.IO.FileStream fstream = new System.IO.FileStream(file.FullName, FileMode.CreateNew);

				fstream.Close();

			    return true;

			}

			catch (IOException)
			{
													
				file.Refresh();
								
				if (file.Exists)
					return false;
				else
					throw;
								
			}				
			
		}
		
		/// <summary>
		/// Any exception gives false, including one thrown by the target's GetCanonicalPath when
		/// the target was built from a bad path.
		/// </summary>
		internal Boolean RenameTo(JavaFile jf)
		{			
						
			try
			{

				if (lfile != null) {

					return lfile.MoveTo(jf.GetCanonicalPath());

				}
				
				if (this.IsDirectory()) {
					
					(new System.IO.DirectoryInfo(this.file.FullName)).MoveTo(jf.GetCanonicalPath());
					
				}
				
				else {
					
					this.file.MoveTo(jf.GetCanonicalPath());
					
				}
				
			}
			
			catch (Exception)
			{
				
				return false;
				
			}
			
			return true;
			
		}
		
		/// <summary>
		/// Throws pending when no backend is set, e.g. a FileNotFoundException for an empty path.
		/// </summary>
		internal string GetCanonicalPath()
		{

			if (lfile != null)
				return lfile.FullName;
			
			else if (file != null)
				return file.FullName;
			
			else
				throw this.pending;
		}

		internal JavaFile GetCanonicalFile()
		{
			return new JavaFile(GetCanonicalPath());
		}

		/// <summary>
		/// Falls back to the raw path when only the long-path backend is set.
		/// </summary>
		internal string GetAbsolutePath()
		{
			if (file != null)
				return file.FullName;
			else
				return this.path;
		}

		internal Boolean IsDirectory()
		{
			if (lfile != null)
				return lfile.IsDirectory();
			
			if (file != null)
				return Directory.Exists(file.FullName);

			return false;
		}
		
		internal Boolean IsFile()
		{
			if (lfile != null)
				return lfile.IsFile();
			
			if (file != null)
				return File.Exists(file.FullName);

			return false;
		}
		
		internal Boolean IsHidden()
		{
			if (lfile != null)
				return lfile.IsHide();
			
			if (file != null)
				return ((file.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden);
			else
				return false;
		}

		/// <summary>
		/// Returns false whenever the FileInfo backend is unset, so long paths never count as
		/// absolute.
		/// </summary>
		internal Boolean IsAbsolute()
		{
			if (file == null)
				return false;
				
			return Path.IsPathRooted(this.path);
		}

		internal Boolean CanWrite()
		{
			if (lfile != null)
				return ! lfile.IsReadOnly();

			// Reports writable when neither backend is set.
			if (file == null)
				return true;
			else
				return ((file.Attributes & FileAttributes.ReadOnly) != FileAttributes.ReadOnly);
		}

		internal bool Mkdirs()
		{

			return this.Mkdirs(true);

		}

		/// <summary>
		/// With allowExtension false, a path that has an extension is treated as a file and only
		/// its parent is created, e.g. "C:\\out\\report.txt" creates "C:\\out"; Mkdirs() passes
		/// true.
		/// </summary>
		internal bool Mkdirs(Boolean allowExtension)
		{

			try
			{
								
				if (lfile != null) {

					lfile.CreateDirectory();
					
					return true;

				}
				
				
				if (!allowExtension && System.IO.Path.HasExtension(file.FullName))
					System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file.FullName));
				else
					System.IO.Directory.CreateDirectory(System.IO.Path.GetFullPath(file.FullName));
				

			}

			catch (Exception)
			{
				
				return false;
				
			}
			
			return true;
			
		}
		
		/// <summary>
		/// Each entry is normalized, then cut after its last '/' and then after its last '\\', e.g.
		/// "C:\\a\\b.txt" becomes "b.txt"; any exception yields an empty array.
		/// </summary>
		internal string[] List()
		{
			
			try
			{
				String[] list;

				if (lfile != null)

					list = lfile.GetFileSystemEntries();
				
				else

					list = Directory.GetFileSystemEntries(file.FullName);

				string[] strings = new string[list.Length];

				for (int i = 0; i < strings.Length; i++)
				{

					strings[i] = Converter.GetNormalizedString(list[i]);
					
					int lastSlash = strings[i].LastIndexOf('/');
					
					strings[i] = strings[i].Substring(lastSlash + 1);

					lastSlash = strings[i].LastIndexOf('\\');

					strings[i] = strings[i].Substring(lastSlash + 1);
					
				}

				return strings;

			}
			
			catch (Exception)
			{
				
				return new String[0];
				
			}
			
		}
		
		/// <summary>
		/// Rebuilds each child from this directory's canonical path and the bare name from List.
		/// </summary>
		internal JavaFile[] ListFiles()
		{			
			String[] fileNames = this.List();
			JavaFile[] files = new JavaFile[fileNames.Length];
			
			for (int i = 0; i < fileNames.Length; i++)
				files[i] = new JavaFile(this.GetCanonicalPath(),fileNames[i]);
				
			return files;						
		}
		
		internal JavaFile[] ListFiles(FileFilter filter)
		{
			String[] fileNames = this.List();

			JavaFile file;
			
			ArrayList availableFiles = new ArrayList();
			
			for (int i = 0; i < fileNames.Length; i++)
			{
				
				file = new JavaFile(GetCanonicalPath(), fileNames[i]);
				
				// A null filter accepts every entry.
				if (filter == null || filter.Accept(file))
					availableFiles.Add(file);
				
			}
			
			JavaFile[] returnFiles = new JavaFile[availableFiles.Count];
						
			for (int i = 0; i < returnFiles.Length; i++)
				returnFiles[i] = (JavaFile)availableFiles[i];
			
			return returnFiles;
			
		}
		
		/// <summary>
		/// Reads only the FileInfo backend, and on any exception returns null, unlike List() which
		/// returns an empty array.
		/// </summary>
		internal string[] List(FilenameFilter filter)
		{
			
			try
			{
				String[] list = Directory.GetFileSystemEntries(file.FullName);

				ArrayList availableFiles = new ArrayList();

				for (int i = 0; i < list.Length; i++)
				{

					string name = Converter.GetNormalizedString(list[i]);
					
					int lastSlash = name.LastIndexOf('/');
					
					name = name.Substring(lastSlash + 1);

					lastSlash = name.LastIndexOf('\\');

					name = name.Substring(lastSlash + 1);

					if (filter == null || filter.Accept(this, name))
						availableFiles.Add(name);

				}

				string[] returnFiles = new string[availableFiles.Count];
				
				for (int i = 0; i < returnFiles.Length; i++)
					returnFiles[i] = (string)availableFiles[i];

				return returnFiles;
				
			}
			
			catch (Exception)
			{
				
				return null;

			}
		}
	
		/// <summary>
		/// Returns null for paths handled by FileInfo.
		/// </summary>
		internal System.IO.FileStream OpenLFile(string mode) {
			
			if (lfile != null) return lfile.OpenFile(mode);

			else return null;
		
		}


		#endregion
		
		#region statics

		internal static char separatorChar
		{
			get
			{
				return System.IO.Path.DirectorySeparatorChar;
			}
		}

		/// <summary>
		/// Long paths open through LFileInfo with mode "r" only for FileMode.Open and "rw"
		/// otherwise, without using access or share; if no long-path backend was built, the path
		/// falls through to a normal FileStream.
		/// </summary>
		internal static Stream OpenFile(String path, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share) {

			if (JavaFile.IsFilePathTooLong(path)) {

				JavaFile temp = new JavaFile(path);

				if (temp.lfile != null) {

					if (mode == FileMode.Open) return temp.lfile.OpenFile("r");

					else return temp.lfile.OpenFile("rw");
				
				}

			}
		
			return new FileStream(path, mode, access, share);
		
		}

		#endregion
	}

}
