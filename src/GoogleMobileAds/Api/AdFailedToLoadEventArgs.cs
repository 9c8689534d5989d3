/*
 * Event data carrying the error message when an ad fails to load.
 */
namespace GoogleMobileAds.Api
{	
	using System;
	using UnityEngine;
	
	public class AdFailedToLoadEventArgs: EventArgs
	{
		public string Message { get; set; }
	}
}
