using System;
using System.Runtime.Remoting.Channels.Ipc;


/// <summary>
/// 名前付き通信
/// </summary>
namespace WelmeVan
{
    /// <summary>
    /// 名前付き通信クライアント
    /// Ver.1.0.0.1 Since2017/03/16
    /// </summary>
    class IpcClient
    {
        /// <summary>
        /// Holds a remoting proxy, so each call through it crosses to the hosting process.
        /// </summary>
        IpcStatus       _ipcStatus;
        IpcClientChannel _clientChannel;

        /// <summary>
        /// コンストラクタ
        /// 名前付き通信用サーバの状態の受け取りクラスの獲得
        /// </summary>
        /// <param name="portName">チャンネル名</param>
        /// <param name="objUri">オブジェクト名</param>
        public IpcClient(string portName, string objUri)
        {
            // A new client channel is made for each instance and registered with security turned
            // on by the true argument.
            _clientChannel = new IpcClientChannel();

            // チャンネルの登録
            System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(_clientChannel, true);

            //サーバーオブジェクトの取得
            string objNameS = string.Format("ipc://{0}/{1}", portName, objUri);
            _ipcStatus = Activator.GetObject(typeof(IpcStatus), objNameS) as IpcStatus;
        }

        /// <summary>
        /// デストラクタ
        /// 名前付き通信用クライアントのアンレジスタ
        /// </summary>
        ~IpcClient()
        {

            // Any exception from unregistering is swallowed here, so nothing escapes the finalizer
            // thread.
            try
            {
                System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(_clientChannel);
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// 名前付き通信用サーバへの通知処理
        /// </summary>
        /// <param name="status"></param>
        public void noticeStatus(string status)
        {
            // Any failure of the remote call is passed to the caller unchanged.
            try
            {
                //サーバーメソッドの呼び出し
                _ipcStatus.ChangeStatus(status);
            }
            catch(Exception)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// 名前付き通信用状態受取クラス
    /// </summary>
    public class IpcStatus : MarshalByRefObject
    {
        /// <summary>
        /// 名前付き通信用サーバイベント引数クラス
        /// </summary>
        public class StatusEventArgs : EventArgs
        {
            /// <summary>
            /// Holds the status string given to ChangeStatus; it stays null until setState is
            /// called.
            /// </summary>
            private string _State;

            public StatusEventArgs()
            {

            }

            /// <summary>
            /// 名前付き通信スレッドからの状態取得
            /// </summary>
            /// <param name="state"></param>
            public void setState(String state)
            {
                _State = state;
            }

            public String getState()
            {
                return _State;
            }
        }

        /// <summary>
        /// 名前付き通信用サーバイベントデリゲートの宣言
        /// </summary>
        /// <param name="e"></param>
        public delegate void CallEventHandler(StatusEventArgs e);

        /// <summary>
        /// 名前付き通信用サーバイベントデリゲートの宣言
        /// </summary>
        public event CallEventHandler OnStatusEvent;

        /// <summary>
        /// 名前付き通信用サーバから状態の変更通知
        /// </summary>
        /// <param name="status"></param>
        public void ChangeStatus(string status)
        {
            // If no handler is subscribed, the status is dropped without notice.
            if (OnStatusEvent != null)
            {
                //引数クラスの実体化
                StatusEventArgs noticeEventArgs = new StatusEventArgs();

                noticeEventArgs.setState(status);
                OnStatusEvent(noticeEventArgs);
            }
        }

        //;クライアントの生存期間をサーバーから指定するときはnullを指定する
        public override Object InitializeLifetimeService()
        {
            // A null lease gives the object an unlimited lifetime, so it is not disconnected while
            // clients still hold proxies.
            return null;
        }
    }
}
