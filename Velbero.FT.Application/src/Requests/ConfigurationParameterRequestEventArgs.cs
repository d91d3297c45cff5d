/*
 * Carries one ConfigurationParameter to handlers of the configuration parameter request and update
 * delegates declared beside SystemRequest.
 */
using System;
using Velbero.FT.Configuration;

namespace Velbero.FT.Application.Requests
{
	/// <summary>
	/// Summary description for ConfigurationParameterRequestEventArgs.
	/// </summary>
	public class ConfigurationParameterRequestEventArgs : EventArgs
	{
		public ConfigurationParameter ConfigurationParameter;

		public ConfigurationParameterRequestEventArgs(ConfigurationParameter param)
		{
			this.ConfigurationParameter = param;
		}
	}
}
