/*
 * Holds at most one proxy core: StartAsync creates and starts it only when none exists, and
 * StopAsync stops it and drops the reference. Starting again while a core is held yields an
 * already completed false result, while stopping with no core yields an already completed true
 * result.
 */
using System.Threading.Tasks;
using Lanvaria.WssSipProxy.Core;

namespace Lanvaria.WssSipProxy
{
    /// <summary>
    /// Сервис, обеспечивающий доступ к ядру ws-sip прокси
    /// </summary>
    public class WssSipProxyService
    {
        private WssSipProxyCore m_WssSipProxyCore = null;

        /// <summary>
        /// Запускает ws-sip прокси
        /// </summary>
        public Task<bool> StartAsync( WssSipProxySettings settings )
        {
            if ( m_WssSipProxyCore != null )
            {
                TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                tcs.TrySetResult( false );
                return tcs.Task;
            }

            m_WssSipProxyCore = new WssSipProxyCore();
            return m_WssSipProxyCore.StartAsync( settings );
        }

        /// <summary>
        /// Останавливает ws-sip прокси
        /// </summary>
        public Task<bool> StopAsync()
        {
            if ( m_WssSipProxyCore == null )
            {
                TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                tcs.TrySetResult( true );
                return tcs.Task;
            }

            // The reference is cleared before the stop task finishes, so a following StartAsync
            // can build a new core while the old one is still stopping.
            Task<bool> t = m_WssSipProxyCore.StopAsync();
            m_WssSipProxyCore = null;
            return t;
        }
    }
}
