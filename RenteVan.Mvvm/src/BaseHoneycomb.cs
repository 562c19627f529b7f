/*
 * A WPF user-control base class whose subclasses can raise a single static power-changed event.
 * The event's arguments carry an on/off flag, and subscribers hear it from every instance.
 */
using System;
using System.Windows.Controls;

namespace RenteVan.Mvvm
{
	public class BaseHoneycomb : UserControl
	{
		public static event PowerChangedEventHandel PowerChangedEvent;

		public BaseHoneycomb()
		{
		}

		protected virtual void OnPowerChangedEvent(object sender, PowerChangedEventArgs e)
		{
			// Skips the raise when no handler is subscribed, which avoids calling a null delegate.
			if (PowerChangedEvent != null)
			{
				PowerChangedEvent(sender, e);
			}
		}
	}
	public class PowerChangedEventArgs : EventArgs
	{
		private bool _powerState;
		public bool PowerState
		{
			get
			{
				return _powerState;
			}

			set
			{
				_powerState = value;
			}
		}

		public PowerChangedEventArgs(bool state)
		{
			_powerState = state;
		}
	}
}
