/*
 * Holds IServicesWorking workers in insertion order and sends each lifecycle command to all of
 * them: Begin calls Start, End calls Stop, Pause calls OnPause and Continue calls OnContinue. The
 * list holds IServicesWorking rather than T, so Add accepts any implementation.
 */
using System.Collections.Generic;
namespace Raldalin.Business.Sync
{
    /// <summary>
    /// 服务池
    /// </summary>
    public class ServicesPool<T>
        where T:IServicesWorking
    {
        List<IServicesWorking> _services = null;

        /// <summary>
        /// 初始化服务池
        /// </summary>
        public ServicesPool()
        {
            _services = new List<IServicesWorking>();
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="services"></param>
        public void Add(IServicesWorking services)
        {
            // Duplicates are kept, so an instance added twice receives every command twice.
            _services.Add(services);
        }

        public void Begin()
        {
            // An exception from one service ends the loop, and the services after it are not
            // reached.
            foreach (var service in _services)
            {
                service.Start();
            }
        }

        public void End()
        {
            foreach (var service in _services)
            {
                service.Stop();
            }
        }

        /// <summary>
        /// 停止工作
        /// </summary>
        public void Pause()
        {
            // Paused services stay in the list, so Continue or End still reaches them.
            foreach (var service in _services)
            {
                service.OnPause();
            }
        }

        /// <summary>
        /// 继续工作
        /// </summary>
        public void Continue()
        {
            foreach (var service in _services)
            {
                service.OnContinue();
            }
        }
    }
}
