/*
 * Installs files by reading byte arrays from resources embedded in the assembly that holds
 * EntryPoint and writing them to disk. It also runs an external tool with a hidden window, passing
 * a source path and a destination path. ExtractCryptFile writes a resource to a temporary file
 * next to the target, runs the tool from that file into the target, and then deletes the temporary
 * file. UncryptFiles and UncryptDirectory run the same tool with one path as both source and
 * destination, and UncryptDirectory also walks subdirectories. Most methods log the exception
 * message under their own trace category and then rethrow it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;

namespace ObroVik.OL
{
	public class FileInstaller
	{
		/// <summary>
		/// Opens the resource set named by resource, reads entry resourceID as a byte array and
		/// writes it to targetFile, replacing any file already there.
		/// </summary>
		private static void ExtractFileFromResource(string resource, string resourceID, string targetFile)
		{
			try
			{
				FileStream fs = null;
				ResourceManager rm = new ResourceManager(resource, typeof(EntryPoint).Assembly);
				if (rm == null)
					throw new Exception(resource + " not found.");
				if (rm != null)
				{
					byte[] array = (byte[]) rm.GetObject(resourceID);
					try
					{
						fs = new FileStream(targetFile, FileMode.Create);
						fs.Write(array, 0, array.Length);
					} 
					finally 
					{ 
						// The finally block closes the stream even when Write throws, so the
						// target file is not left locked.
						if (fs != null)
							fs.Close();
					}
				}
			}
			catch(Exception exc)
			{
				Trace.WriteLine(exc.Message, "ExtractFileFromResource");
				throw exc;
			}
		}

		/// <summary>
		/// Runs encryptFile with srcFile and dstFile as its arguments and blocks until the tool
		/// exits. The tool and the source must exist, and an existing destination is refused unless
		/// overwrite is true. The tool's exit code is never read.
		/// </summary>
		private static void EncryptFile(string encryptFile, string srcFile, string dstFile, bool overwrite)
		{
			try
			{
				Process proc = null;
                if (!File.Exists(encryptFile))
                    throw new FileNotFoundException(encryptFile);

                if (!File.Exists(srcFile))
                    throw new FileNotFoundException(srcFile);

                if (!overwrite && File.Exists(dstFile))
                    throw new Exception("File already exists " + dstFile);

                proc = new Process();
                proc.StartInfo.FileName = encryptFile;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Each path is wrapped in quotes so that a path with spaces, such as C:\My
                // Docs\a.x, stays one argument.
                proc.StartInfo.Arguments = "\"" + srcFile + "\" \"" + dstFile + "\"";
                proc.Start();
                proc.WaitForExit();
                proc.Close();

            }
			catch (Exception exc)
			{
				Trace.WriteLine(exc.Message, "EncryptFile");
				throw exc;
			}

		}

		/// <summary>
		/// Runs a setup tool with the given command line and waits until it ends.
		/// </summary>
		internal static void Execute(string fileName, string arguments)
		{
			using (Process proc = Process.Start(new ProcessStartInfo(fileName, arguments) { WindowStyle = ProcessWindowStyle.Hidden }))
				proc.WaitForExit();
		}

		internal static void DeleteFile(string file)
		{
			try
			{
				// A missing file is skipped without error.
				if (File.Exists(file))
				{
					File.Delete(file);
				}
			}
			catch (Exception exc)
			{
				Trace.WriteLine(exc.Message, "DeleteFile");
				throw exc;
			}
		}

		internal static void DeleteDirWithFiles(string dir)
		{
			try
			{
				// Only a path that contains "Vallarex" after its first character is removed,
				// together with all of its contents.
				if (dir.IndexOf("Vallarex") > 0)
					if (Directory.Exists(dir))
					{
						Directory.Delete(dir, true);
					}	
			}
			catch (Exception exc)
			{
				Trace.WriteLine(exc.Message, "DeleteDir");
				throw exc;
			}
		}

		internal static void DeleteDir(string fullDir)
		{
			try
			{
				// A directory is removed only when it holds no files and no subdirectories;
				// otherwise it is left as it is.
				if (Directory.Exists(fullDir))
				{
					string[] files = Directory.GetFiles(fullDir);
					string[] dirs = Directory.GetDirectories(fullDir);
					if (files.Length==0 && dirs.Length==0)
					{
						Directory.Delete(fullDir);
					}
				}
			}
			catch (Exception exc)
			{
				Trace.WriteLine(exc.Message, "DeleteDir");
				throw exc;
			}
		}

		internal static void ExtractCryptFile(string product, string index, string targetFile, string encryptFile)
		{
			try
			{
				// Product and index are compared without regard to case; any other combination
				// does nothing.
				if (product.ToUpper() == Consts.productOBDELIXOlFormsManager.ToUpper())
				{
					if (index.ToUpper() == "crypt2003".ToUpper())
					{
						// For example, C:\App\Forms.dll gives C:\App\Forms.<cryptext> as the
						// temporary file. If EncryptFile throws, for instance because the target
						// already exists, DeleteFile is not reached.
						string tmpFile = Path.Combine(Path.GetDirectoryName(targetFile), Path.GetFileNameWithoutExtension(targetFile) + "." + Consts.cryptext);
						ExtractFileFromResource(Consts.recourceOBDELIXOlFormsManager, index, tmpFile);
						EncryptFile(encryptFile, tmpFile, targetFile, false);
						DeleteFile(tmpFile);
					}
					if (index.ToUpper() == "crypt2005".ToUpper())					
					{
						string tmpFile = Path.Combine(Path.GetDirectoryName(targetFile), Path.GetFileNameWithoutExtension(targetFile) + "." + Consts.cryptext);
						ExtractFileFromResource(Consts.recourceOBDELIXOlFormsManager, index, tmpFile);
						EncryptFile(encryptFile, tmpFile, targetFile, false);
						DeleteFile(tmpFile);
					}
				}
			}
			catch(Exception exc)
			{
				Trace.WriteLine(exc.Message, "ExtractCryptFile");
				throw exc;
			}

		}

		/// <summary>
		/// Does nothing if the tool is missing. filesList holds names relative to dir separated by
		/// semicolons, such as "a.dll;b.dll"; names not found in dir are skipped.
		/// </summary>
		internal static void UncryptFiles(string encryptFile, string dir, string filesList)
		{
			if (!File.Exists(encryptFile))
			{
				return;
			}
			
			try
			{
				string[] files = filesList.Split(Convert.ToChar(";"));
				for (int i=0; i<files.Length; i++)
				{
					if (File.Exists(Path.Combine(dir, files[i])))
					{
						// Source and destination are the same path, so overwrite must be true or
						// the existence check would throw.
						EncryptFile(encryptFile, Path.Combine(dir, files[i]), Path.Combine(dir, files[i]), true);
					}
				}
			}

			catch(Exception exc)
			{
				Trace.WriteLine(exc.Message, "UncryptFiles");
				throw exc;
			}

		}

		/// <summary>
		/// Returns silently if the tool or dir is missing. Files in dir are processed first, then
		/// each subdirectory is handled recursively.
		/// </summary>
		internal static void UncryptDirectory(string encryptFile, string dir)
		{
			if (!File.Exists(encryptFile))
			{
				return;
			}
			
			if (!Directory.Exists(dir))
			{
				return;
			}
			
			try
			{				
				string[] files = Directory.GetFiles(dir);

				for (int i=0; i<files.Length; i++)
				{
					if (File.Exists(files[i]))
					{
						
						if (Directory.Exists(files[i]))
						{
							System.Windows.Forms.MessageBox.Show(files[i]);
							return;
						}
						EncryptFile(encryptFile, files[i], files[i], true);
					}
				}

				// Recursion covers the whole tree below dir.
				string[] dirs = Directory.GetDirectories(dir);

				for (int i=0; i<dirs.Length; i++)
				{
					UncryptDirectory(encryptFile, dirs[i]);
				}

			}
			catch(Exception exc)
			{
				Trace.WriteLine(exc.Message, "UncryptDirectory");
				throw exc;
			}

		}


		internal static void ExtractFile(string product, string index, string targetFile)
		{
			try
			{
				// Only productANY with index "encrypt" writes anything: the "encrypt" entry of
				// Consts.recourceOBDELIXOlEncrypt is written to targetFile.
				if (product.ToUpper() == Consts.productANY.ToUpper())
				{
					if (index.ToUpper() == "encrypt".ToUpper())
					{
						ExtractFileFromResource(Consts.recourceOBDELIXOlEncrypt, "encrypt", targetFile);
					}
				}
			}
			catch(Exception exc)
			{
				Trace.WriteLine(exc.Message, "ExtractFile");
				throw exc;
			}

		}
	}
}
