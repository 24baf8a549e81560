/*
 * Static helpers for a Windows Forms program: string-to-number and string-to-bool conversion that
 * accepts empty text, splitting a string one field at a time, file and folder operations that
 * report failures in message boxes, sorted file and folder listings filtered by extension or
 * walked recursively, a character whitelist check, and searches of running processes by name and
 * main window title. The methods share no state, and each can be called on its own.
 */
namespace WelmeVan
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.IO;
    using System.Diagnostics;

    class Union
    {
        /// <summary>
        /// Empty text gives 0; any other text goes to int.Parse, so non-numeric or out-of-range
        /// text throws.
        /// </summary>
        public static int ToInt( string text )
        {
            if ( text.Length == 0 ) return ( 0 );
            return ( int.Parse( text ) );
        }

        public static uint ToUInt( string text )
        {
            if ( text.Length == 0 ) return ( 0 );
            return ( uint.Parse( text ) );
        }

        /// <summary>
        /// A 32-bit process parses the text as uint and a 64-bit one as ulong, then casts it to
        /// long, so values above long.MaxValue become negative.
        /// </summary>
        public static IntPtr ToIntPtr( string text )
        {
            if ( text.Length == 0 ) return ( IntPtr.Zero );
            if ( IntPtr.Size == 4 ) return ( new IntPtr( uint.Parse( text ) ) );
            return ( new IntPtr( (long)ulong.Parse( text ) ) );
        }

        public static long ToLong( string text )
        {
            if ( text.Length == 0 ) return ( 0 );
            return ( long.Parse( text ) );
        }

        public static ulong ToULong( string text )
        {
            if ( text.Length == 0 ) return ( 0 );
            return ( ulong.Parse( text ) );
        }

        /// <summary>
        /// Empty text is false. True and False match in any case. Any other text is parsed as an
        /// int, where 0 is false and any other number is true, so 2 gives true and yes throws.
        /// </summary>
        public static bool ToBool( string text )
        {
            if ( text.Length == 0 ) return ( false );
            if ( string.Compare( text, "False", true ) == 0 ) return ( false );
            if ( string.Compare( text, "True", true ) == 0 ) return ( true );
            if ( int.Parse( text ) == 0 ) return ( false );
            return ( true );
        }

        /// <summary>
        /// Moves the text before the first separator into output and keeps the rest in input, so
        /// each call consumes one field. Example: a,b,c with a comma separator gives output a and
        /// input b,c. Once no separator is left, the whole remainder goes to output and input is
        /// emptied. Returns false only when input is already empty, which ends a loop after the
        /// last field.
        /// </summary>
        public static bool GetSplitData( ref string input, ref string output, string separater )
        {
            int index = 0;
            if ( input.Length < 1 ) return ( false );
            index = input.IndexOf( separater );
            if ( index < 0 )
            {
                output = input;
                input = input.Remove(0, input.Length);
            } else
            {
                output = input.Substring(0, index);
                input = input.Substring(index + separater.Length);
            }
            return ( true );
        }

        // ファイルの削除を行う
        public static void DeleteFile(string filePath)
        {
            // Failures are shown in a message box, not thrown; FileNotFoundException is caught
            // before the IOException it derives from.
            try
            {
                File.Delete(filePath);
            }
            catch (FileNotFoundException e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            catch (IOException e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            catch (UnauthorizedAccessException)
            {
                MessageBox.Show("Unable to access file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
        }

		// フォルダの作成を行う
		public static int CreateDirectory( string path )
        {
			// Returns -1 only when access is denied, after showing a message; success and any
			// IOException both return 0 with no message.
			try
            {
				Directory.CreateDirectory(path);
			}
			catch ( IOException )
            {
				return ( 0 );
			}
			catch ( UnauthorizedAccessException )
            {
				MessageBox.Show("Unable to access directory.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				return ( -1 );
			}
			return ( 0 );
		}

		// フォルダの削除を行う
		public static void DeleteDirectory( string path )
        {
			// Deletes the folder and all its contents. A missing folder is silently ignored, and
			// other exceptions such as IOException reach the caller.
			try
            {
				Directory.Delete(path, true);
			}
			catch ( DirectoryNotFoundException )
            {
			}
			catch ( UnauthorizedAccessException )
            {
				MessageBox.Show("Unable to access directory.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			}
		}

		// 指定フォルダのファイル一覧を指定拡張子を指定して取得する
		public static string[] FindFile( string path, string extension )
        {
			int index;
            string[] fnames = Directory.GetFiles( path );
			Array.Sort( fnames );
			List<string> srcFileNames = new List<string>( fnames );

			// Walks backwards so that RemoveAt does not shift entries still to be checked;
			// srcFileNames starts as a copy of fnames, so index i names the same entry in both.
			// Path.GetExtension includes the dot and is compared ignoring case, so pass .txt
			// rather than txt.
			index = fnames.Length - 1;
			for ( ; index >= 0; index-- )
            {
				if ( string.Compare( Path.GetExtension( fnames[index] ), extension, true ) != 0 ) srcFileNames.RemoveAt( index );
			}
			return ( srcFileNames.ToArray() );
		}

		// 指定フォルダのファイル名だけを指定拡張子を指定して取得する
		public static string[] FindFileName( string path, string extension )
        {
			int index;
			string[] fnames = Directory.GetFiles( path );
			Array.Sort( fnames );
			List<string> srcFileNames = new List<string>( fnames );

			index = fnames.Length - 1;
			for ( ; index >= 0; index-- )
            {
				if ( string.Compare( Path.GetExtension( fnames[index] ), extension, true ) != 0 ) srcFileNames.RemoveAt( index );
			}
			// Same filtering as FindFile, then each full path is cut down to its file name.
			string[] dat = srcFileNames.ToArray();
			index = 0;
			for ( ; index < dat.Length; index++ )
            {
				dat[index] = Path.GetFileName( dat[index] );
			}
			return ( dat );
		}

		// 指定フォルダのファイル名だけを指定拡張子を指定して取得する
		// 戻り値にはファイル名のみを返し、拡張子は削除する
		public static string[] FindFileNameNoExt( string path, string extension )
        {
			int index;
			string[] fnames = Directory.GetFiles( path );
			Array.Sort( fnames );
			List<string> srcFileNames = new List<string>( fnames );

			index = fnames.Length - 1;
			for ( ; index >= 0; index-- )
            {
				if ( string.Compare( Path.GetExtension( fnames[index] ), extension, true ) != 0 ) srcFileNames.RemoveAt( index );
			}
			// Strips both directory and extension, so C:\d\a.txt becomes a.
			string[] dat = srcFileNames.ToArray();
			index = 0;
			for ( ; index < dat.Length; index++ )
            {
				dat[index] = Path.GetFileNameWithoutExtension( dat[index] );
			}
			return ( dat );
		}

		// 指定フォルダ以下に含まれるフォルダ一覧を取り出す
		public static string[] GetDirectorys( string path )
        {
            int index, count;

			// One trailing backslash is removed before listing.
			if ( path[path.Length - 1] == '\\' )
            {
                path = path.Remove(path.Length - 1, 1);
            }
			string[] dirs = Directory.GetDirectories( path );
			Array.Sort( dirs );

			if ( dirs.Length < 1 ) return ( dirs );

			List<string> getName = new List<string>( dirs );

			index = 0;
			count = 0;
			int offset = 0;
			// Depth-first: each folder's recursive subfolder list is inserted right after it, and
			// offset counts the entries inserted so far, so positions in getName stay aligned with
			// dirs. Example: for dirs A and B, where A contains A\x, the result is A, A\x, B.
			for ( ; index < dirs.Length; index++ )
            {
				var subdir = GetDirectorys( dirs[index] );
				for ( count = 0; count < subdir.Length; count++ )
                {
					getName.Insert( index + offset + count + 1, subdir[count] );
				}
				offset += subdir.Length;
			}
			return ( getName.ToArray() );
		}

		// 指定ビットを立てた値を返す
		public static int BIT( int bit ){
			// BIT(3) gives 8; C# uses only the low five bits of the shift count, so BIT(32) gives
			// 1.
			return( 1 << bit );
		}

        // 入力された文字列が英数字と許可文字だけで構成されているか確認する
        public static bool CheckANChar(string str, string enableStr)
        {
            // Each character must be an ASCII letter or digit or appear in enableStr, and the
            // first character that is neither returns false. ret only becomes true once a
            // character passes, so an empty string gives false; a null enableStr allows only
            // letters and digits.
            bool ret = false;
            for (int i = 0; i < str.Length; i++)
            {
                if (('0' <= str[i] && str[i] <= '9') ||
                    ('A' <= str[i] && str[i] <= 'Z') ||
                    ('a' <= str[i] && str[i] <= 'z'))
                {
                    ret = true;
                    continue;
                }
                else
                {
                    int count = 0;
                    if (enableStr != null)
                    {
                        for (int j = 0; j < enableStr.Length; j++)
                        {
                            if (str[i] == enableStr[j])
                            {
                                count++;
                                ret = true;
                                break;
                            }
                        }
                    }
                    if (count == 0) return (false);
                }
            }
            return (ret);
        }

        // ウインドウが存在するかどうかを確認する
        public static bool CheckWindowExist(string processName, string windowTitle)
        {
            // Needs an exact, case-sensitive match of both process name and title. Processes
            // without a main window title are skipped, and every titled process is written to the
            // console during the search.
            foreach (Process p in Process.GetProcesses())
            {
                if (p.MainWindowTitle.Length != 0)
                {
                    Console.WriteLine("process name:" + p.ProcessName);
                    Console.WriteLine("title name:" + p.MainWindowTitle);
                    if (string.Compare(p.ProcessName, processName) == 0 &&
                        string.Compare(p.MainWindowTitle, windowTitle) == 0) return (true);
                }
            }
            return (false);
        }

        /// <summary>
        /// Collects the titles of every process with this name whose main window title contains
        /// windowTitlePart, matched case-sensitively; the list is empty when nothing matches.
        /// </summary>
        public static List<string> SearchWindowExist(string processName, string windowTitlePart)
        {
            List<string> windowList = new List<string>();

            foreach ( Process p in Process.GetProcesses() )
            {
                if ( p.MainWindowTitle.Length != 0 )
                {
                    if ( string.Compare(p.ProcessName, processName) == 0 &&
                         p.MainWindowTitle.IndexOf(windowTitlePart) >= 0 )
                    {
                        Console.WriteLine("list process name:" + p.ProcessName);
                        Console.WriteLine("list title name:" + p.MainWindowTitle);
                        windowList.Add(p.MainWindowTitle);
                    }
                }
            }

            return ( windowList );
        }

        public static bool CheckWindowExistOutList(string processName, string windowTitlePart,
            IReadOnlyCollection<string> outsideList )
        {
            foreach (Process p in Process.GetProcesses())
            {
                if (p.MainWindowTitle.Length != 0)
                {
                    Console.WriteLine("process name:" + p.ProcessName);
                    Console.WriteLine("title name:" + p.MainWindowTitle);
                    if (string.Compare(p.ProcessName, processName) == 0 &&
                        p.MainWindowTitle.IndexOf(windowTitlePart) >= 0)
                    {
                        // A match counts only if its title is not in outsideList, so known windows
                        // can be excluded; with an empty list, the first match returns true.
                        if (outsideList.Count > 0)
                        {
                            bool listed = false;
                            foreach (string title in outsideList)
                            {
                                if (string.Compare(p.MainWindowTitle, title) == 0)
                                {
                                    listed = true;
                                    break;
                                }
                            }
                            if (!listed)
                            {
                                return (true);
                            }
                        } // if (outsideList.Count > 0)
                        else
                        {
                            return (true);
                        }
                    }
                }
            }
            return (false);
        }
    }
}
