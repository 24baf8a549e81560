/*
 * Exchanges UTF-8 text between two processes through a pair of named, paging-file-backed Windows
 * memory sections, one for each direction. One side calls CreateMemory, which creates or reuses
 * the sections objectName+"Host" and objectName+"Client". The peer calls OpenMemory with the same
 * name and maps them crosswise, so each side's write view is the other side's read view.
 * WriteMemory and ReadMemory use the mapped pointers, so they need one of those calls to have
 * succeeded first. Both hold a named Mutex while they touch the memory. DeleteMemory releases the
 * views and handles; it runs on every failure path and from the finalizer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;


namespace WelmeVan
{
    class SharedMemoryManager
    {

        // ACCESS MODE 一覧
        const uint STANDARD_RIGHTS_REQUIRED = 0x000F0000;

        const uint SECTION_QUERY = 0x0001;
        const uint SECTION_MAP_WRITE = 0x0002;
        const uint SECTION_MAP_READ = 0x0004;
        const uint SECTION_MAP_EXECUTE = 0x0008;
        const uint SECTION_EXTEND_SIZE = 0x0010;

        /// <summary>
        /// The five section bits OR to 0x1F; with 0x000F0000 this gives 0x000F001F. That value is
        /// used as FILE_MAP_ALL_ACCESS for opening and for mapping the sections.
        /// </summary>
        const uint SECTION_ALL_ACCESS = (STANDARD_RIGHTS_REQUIRED | SECTION_QUERY |
                                        SECTION_MAP_WRITE |
                                        SECTION_MAP_READ |
                                        SECTION_MAP_EXECUTE |
                                        SECTION_EXTEND_SIZE);

        const uint FILE_MAP_ALL_ACCESS = SECTION_ALL_ACCESS;

        // ページの種別
        const uint PAGE_READWRITE = 0x00000004;

        /// <summary>
        /// Passing this as the file handle makes CreateFileMapping back the section with the paging
        /// file instead of a disk file.
        /// </summary>
        static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>
        /// CreateFileMapping still returns a valid handle when a section of that name already
        /// exists; this last-error code is how that case is told apart.
        /// </summary>
        const int ERROR_ALREADY_EXISTS = 0xB7;

        Mutex mutex = null;

        /// <summary>
        /// SetLastError = true is what lets Marshal.GetLastWin32Error read the code these calls
        /// leave.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr CreateFileMapping(IntPtr hFile,
                                               IntPtr lpAttributes,
                                               uint flProtect,
                                               uint dwMaximumSizeHigh,
                                               uint dwMaximumSizeLow,
                                               string lpName);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr OpenFileMapping(uint dwDesiredAccess,
                                             bool bInheritHandle,
                                             string lpName);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject,
                                           uint dwDesiredAccess,
                                           uint dwFileOffsetHigh,
                                           uint dwFileOffsetLow,
                                           uint dwNumberOfBytesToMap);

        [DllImport("kernel32.dll")]
        static extern void ZeroMemory(IntPtr Destination, uint Length);

        [DllImport("kernel32.dll")]
        static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);

        [DllImport("kernel32.dll")]
        static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// 共有メモリハンドル（読込用）
        /// </summary>
        IntPtr     memReadHandle = IntPtr.Zero;
        /// <summary>
        /// CreateMemory reads the Host mapping and writes the Client one; OpenMemory, on the peer's
        /// side, the opposite.
        /// </summary>
        IntPtr     memWriteHandle = IntPtr.Zero;

        /// <summary>
        /// 共有メモリポインタ（読込用）
        /// </summary>
        IntPtr     memReadPointer = IntPtr.Zero;
        /// <summary>
        /// This is the mapped view this side writes into; it is IntPtr.Zero while nothing is
        /// mapped.
        /// </summary>
        IntPtr     memWritePointer = IntPtr.Zero;

        /// <summary>
        /// Used both as the size of each created section and as the length of every copy and clear.
        /// </summary>
        uint       smemSize;
        byte[]     sendData;
        byte[]     recvData;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="mutexName">Mutex 名</param>
        /// <param name="size">取り扱いバッファサイズ</param>
        public SharedMemoryManager(string mutexName, uint size)
        {
            // Mutex はスレッド競合を防ぐためのもの
            // このアプリケーション内でメモリ毎に専用の Mutex を生成
            mutex = new Mutex(false, mutexName);

            // Because the mutex is named, every process that constructs with the same mutexName
            // shares one lock.
            smemSize = size;
            sendData = new byte[smemSize];
            recvData = new byte[smemSize];
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~SharedMemoryManager()
        {
            DeleteMemory();
        }

        /// <summary>
        /// 名前付きファイル経由でメモリ共有
        /// ※ API 側で使用
        /// </summary>
        /// <param name="objectName">オブジェクト名</param>
        /// <returns></returns>
        public bool CreateMemory(string objectName)
        {
            // 共有メモリを作る
            try
            {
                // 共有メモリ領域取得（Read/Write）
                memReadHandle = CreateFileMapping(INVALID_HANDLE_VALUE,
                                              IntPtr.Zero,
                                              PAGE_READWRITE,
                                              0,
                                              smemSize,
                                              objectName + "Host");
                // The error must be captured straight after each call, because the next API call
                // can overwrite it.
                int readLastError = Marshal.GetLastWin32Error();

                // The second section carries data in the other direction.
                memWriteHandle = CreateFileMapping(INVALID_HANDLE_VALUE,
                                              IntPtr.Zero,
                                              PAGE_READWRITE,
                                              0,
                                              smemSize,
                                              objectName + "Client");
                int writeLastError = Marshal.GetLastWin32Error();

                // オブジェクト取得エラー
                if(memReadHandle == IntPtr.Zero || memWriteHandle == IntPtr.Zero)
                {
                    Marshal.GetLastWin32Error();
                    // If one handle was created and the other was not, DeleteMemory closes the one
                    // that succeeded.
                    DeleteMemory();
                    return false;
                }

                // マップメモリのポインタ取得（Read）
                memReadPointer = MapViewOfFile(memReadHandle, FILE_MAP_ALL_ACCESS, 0, 0, 0);
                // Passing 0 as the byte count above maps the whole section.
                if (memReadPointer == IntPtr.Zero)
                {
                    DeleteMemory();
                    return false;
                }

                // 新規に作られた共有メモリかどうか
                if (readLastError != ERROR_ALREADY_EXISTS)
                {
                    // Zeroing is done only when this call created the section, so data the peer
                    // has already written is kept.
                    ZeroMemory(memReadPointer, smemSize);
                }

                // マップメモリのポインタ取得（Write）
                memWritePointer = MapViewOfFile(memWriteHandle, FILE_MAP_ALL_ACCESS, 0, 0, 0);
                if (memWritePointer == IntPtr.Zero)
                {
                    DeleteMemory();
                    return false;
                }

                // 新規に作られた共有メモリかどうか
                if (writeLastError != ERROR_ALREADY_EXISTS)
                {
                    // Same check for the write side.
                    ZeroMemory(memWritePointer, smemSize);
                }

                // On success both views are mapped, and only a newly created section has been
                // zeroed.
                return true;
            }
            catch (Exception ex)
            {
                // The exception is discarded, cleanup runs, and the method falls through to return
                // false.
                ex.ToString();

                DeleteMemory();
            }

            return false;
        }

        /// <summary>
        /// 名前付きファイル経由で公開されているメモリ（作成時に公開側から渡される名前を付けたもの）を取得
        /// ※ API 呼出し側で使用
        /// </summary>
        /// <param name="objectName"></param>
        /// <returns></returns>
        public bool OpenMemory(string objectName)
        {
            // OpenFileMapping never creates a section, so this fails until the peer has run
            // CreateMemory with the same objectName.
            try
            {
                // 共有メモリを開く
                memReadHandle = OpenFileMapping(FILE_MAP_ALL_ACCESS, false, objectName + "Client");
                // The names are crossed relative to CreateMemory: this side reads "Client" and
                // writes "Host", so text written by either side lands in the other's read view.
                memWriteHandle = OpenFileMapping(FILE_MAP_ALL_ACCESS, false, objectName + "Host");

                if (memReadHandle == IntPtr.Zero || memWriteHandle == IntPtr.Zero)
                {
                    Marshal.GetLastWin32Error();
                    DeleteMemory();
                    return false;
                }

                // マップメモリのポインタ取得
                memReadPointer = MapViewOfFile(memReadHandle, FILE_MAP_ALL_ACCESS, 0, 0, 0);
                memWritePointer = MapViewOfFile(memWriteHandle, FILE_MAP_ALL_ACCESS, 0, 0, 0);

                // If only one view mapped, DeleteMemory unmaps it and closes both handles.
                if (memReadPointer == IntPtr.Zero || memWritePointer == IntPtr.Zero)
                {
                    DeleteMemory();
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                ex.ToString();

                DeleteMemory();
            }

            return false;
        }

        /// <summary>
        /// 共有メモリ解放
        /// </summary>
        public void DeleteMemory()
        {
            // Views are unmapped before their handles are closed. Each field is reset to
            // IntPtr.Zero, so a second call, such as from the finalizer, does nothing.
            if (memReadPointer != IntPtr.Zero)
            {
                UnmapViewOfFile(memReadPointer);
                memReadPointer = IntPtr.Zero;
            }

            if (memWritePointer != IntPtr.Zero)
            {
                UnmapViewOfFile(memWritePointer);
                memWritePointer = IntPtr.Zero;
            }

            if (memReadHandle != IntPtr.Zero)
            {
                CloseHandle(memReadHandle);
                memReadHandle = IntPtr.Zero;
            }

            if (memWriteHandle != IntPtr.Zero)
            {
                CloseHandle(memWriteHandle);
                memWriteHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// 共有メモリ書込み
        /// </summary>
        public void WriteMemory(string strText)
        {
            // 送信データの作成
            byte[] buf  = Encoding.UTF8.GetBytes(strText);

            // 排他オーナーになる
            mutex.WaitOne(Timeout.Infinite, true);

            // メモリ内容をゼロクリア
            // ※ 実行がキャンセルされた場合に情報を残さないようにするのが目的
            ZeroMemory(memWritePointer, smemSize);

            // 送信用メモリ内容をコピー
            Marshal.Copy(buf, 0, memWritePointer, (int)Math.Min((uint)buf.Length, smemSize));

            // 排他オーナーを解放
            mutex.ReleaseMutex();
        }

        /// <summary>
        /// 共有メモリ読込み
        /// </summary>
        public string ReadMemory()
        {
            // 排他オーナーになる
            mutex.WaitOne(Timeout.Infinite, true);

            // 共有メモリからデータ取得
            // ※ 取得データ中にnull文字列が残っているとその後の文字列連結処理でおかしくなるのでここでnull文字を取り除いておく
            Marshal.Copy(memReadPointer, recvData, 0, (int)smemSize);

            // 受信メモリ内容をゼロクリア
            // ※ 終了していたのに取得したデータが残っていた時にデータが残らないようにするのが目的
            //   （Java 側はこちらのメモリをポーリングしているため放置すると次回起動時に残りを取得しようとして不正なデータが取れてしまう可能性がある）
            ZeroMemory(memReadPointer, smemSize);

            // The mutex is held across both the copy and the clear. A writer using the same mutex
            // name therefore cannot put data in between that the clear would then erase.
            mutex.ReleaseMutex();

            // The whole buffer is decoded, including the zeroed tail. For example, with a 16-byte
            // section holding "abc", decoding yields "abc" plus 13 '\0' characters, and TrimEnd
            // leaves "abc".
            return Encoding.UTF8.GetString(recvData).TrimEnd('\0');
        }
    }
}
