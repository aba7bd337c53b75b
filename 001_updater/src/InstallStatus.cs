using System.Windows.Forms;
using System.Security.Cryptography;

namespace updater
{
    /// <summary>
    /// 安装状态枚举
    /// </summary>
    public enum InstallStatus
    {
        /// <summary>
        /// 下载完成
        /// </summary>
        DOWNLOADSUCCESS,
        /// <summary>
        /// 下载失败
        /// </summary>
        DOWNLOADFAIL,
        /// <summary>
        /// 安装完成
        /// </summary>
        INTALLSUCCESS,
        /// <summary>
        /// 安装失败
        /// </summary>
        INSTALLFAIL,
        /// <summary>
        /// 下载错误
        /// </summary>
        UNDOWNLOAD,
        /// <summary>
        ///卸载通知 
        /// </summary>
        UNINSTALL,
        /// <summary>
        /// 正在安装
        /// </summary>
        ININSTALL,
        /// <summary>
        /// 安装文件post
        /// </summary>
        POST,
    }
}
