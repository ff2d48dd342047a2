/*
 * Runs actions on the UI thread: inline if already there, otherwise queued without waiting.
 */
using System;
using GalaSoft.MvvmLight.Threading;

namespace VirtualPuck.Utils
{
	public class UIThreadWorker : IThreadWorker
	{
        public void Do(Action action)
        {
			DispatcherHelper.CheckBeginInvokeOnUI(action);
        }
	}
}
