using System.ComponentModel;

namespace Yukarinette.Panel
{
    /// <summary>
    /// パネルのインターフェース
    /// </summary>
    public interface IPanelInterface
    {
        /// <summary>
        /// ロード中
        /// </summary>
        void Loading(object sender);
        /// <summary>
        /// 保存
        /// </summary>
        void Closing(object sender, CancelEventArgs e);
    }
}
