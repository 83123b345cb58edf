/*
 * Blazor settings page for the rotator that PyxisManager returns for RotatorID. OnInitialized
 * connects if needed and copies the device settings into bound properties, converting the zero
 * offset from steps to degrees. Save validates the backlash steps, then writes back only the
 * values that differ, converting degrees back to steps. Reset restores the device defaults, and
 * failures appear as toasts.
 */
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Jalrobex.Pyxis.LE;
using Pyxis.DeviceManager;
using System;
using System.Threading;

namespace Pyxis.Alpaca.Pages
{
	public partial class PyxisLE : ComponentBase, IDisposable
	{
		[Parameter]
		public int RotatorID { get; set; }

		protected override void OnInitialized()
		{
			try
			{

				if (!RotatorConnected)
				{
					Rotator.Connected = true;
				}
				if (RotatorConnected)
				{
					BacklashCompensationEnabled = Rotator.BacklashEnabled;
					BacklashSteps = Rotator.BacklashSteps;
					Reverse = Rotator.Reverse;
					// The device holds the zero offset in steps. For example, 100 steps with
					// StepsPerRev 3600 gives 36000 / 3600 = 10 degrees.
					var degrees = Rotator.ZeroOffset * 360.0;
					ZeroOffset = degrees / Rotator.StepsPerRev;
					ParkPosition = Rotator.ParkPosition;
				}
				StateHasChanged();
				base.OnInitialized();
			}
			catch(Exception e)
			{
				DisplayError(e.Message);
				// Initialization failure sends the user back to this rotator's settings page.
				Return();
			}
		}

		protected override void OnAfterRender(bool firstRender)
		{
			try
			{
				// This is false when the lookup is missing or not a Rotator, so unknown IDs go
				// home. Exceptions from the lookup take the same route.
				if(!(PyxisManager.GetRotator(RotatorID) is Rotator rotator))
				{
					DisplayError("Unknown PyxisLE requested, redirecting to home");
					NavigationManager.NavigateTo("/", false);
				}
			}
			catch 
			{
				DisplayError("Unknown PyxisLE requested, redirecting to home");
				NavigationManager.NavigateTo("/", false);
			}
			base.OnAfterRender(firstRender);
		}

		/// <summary>
		/// The lookup runs on every access and yields null if the entry is not a Rotator.
		/// </summary>
		private Rotator Rotator { get => PyxisManager.GetRotator(RotatorID) as Rotator; }

		public void Dispose()
		{
		}

		public bool RotatorConnected => Rotator.Connected;

		public bool BacklashCompensationEnabled { get; set; }

		public short BacklashSteps { get; set; }

		public bool Reverse { get; set; }
        public float ParkPosition { get; set; }

		public double ZeroOffset { get; set; }

		public bool ResetEnabled { get; set; }

		public bool AllowReset => !ResetEnabled;

		public void Save ()
		{
			try
			{
				if (!RotatorConnected)
				{
					Rotator.Connected = true;
				}

				// The check runs before any write, so an out-of-range value leaves the device
				// unchanged.
				if (BacklashSteps < 0 || BacklashSteps > 255)
				{
					DisplayWarning("Backlash Steps should be between 0 and 255");
					return;
				}

				if (BacklashCompensationEnabled != Rotator.BacklashEnabled)
				{
					Rotator.BacklashEnabled = BacklashCompensationEnabled;
				}

				if (BacklashSteps != Rotator.BacklashSteps)
				{
					Rotator.BacklashSteps = BacklashSteps;
				}

				if(Reverse != Rotator.Reverse)
				{
					Rotator.Reverse = Reverse;
				}

				if(ParkPosition != Rotator.ParkPosition)
				{
					Rotator.ParkPosition = ParkPosition;
				}

				// For example, 10 degrees at 3600 steps per revolution gives 100 steps. The short
				// cast truncates, so 100.9 becomes 100.
				var zeroOffsetSteps = ZeroOffset * Rotator.StepsPerRev / 360.0;
				var nZeroOffsetSteps = (short)(zeroOffsetSteps);
				if (nZeroOffsetSteps != Rotator.ZeroOffset)
				{
					Rotator.ZeroOffset = nZeroOffsetSteps;
				}

				Thread.Sleep(1000);
				DisplaySuccess("Settings saved!");

			}
			catch (Exception e)
			{
				DisplayError(e.Message);
			}
		}

		private void Return() => NavigationManager.NavigateTo($"/settings/{RotatorID}", false);
		

		private void Reset()
		{
			try
			{
				Rotator.Reset();
				DisplaySuccess("The PyxisLE has been reset to defaults.");
				Return();
			}
			catch (Exception e)
			{
				DisplayError(e.Message);
			}
		}

		[Inject]
		private NavigationManager NavigationManager { get; set; }

		[Inject]
		private IToastService toastService { get; set; }

		private void DisplayError(string message)
		{
			toastService.ShowError(message);
		}

		private void DisplayWarning(string message)
		{
			toastService.ShowWarning(message);
		}

		private void DisplaySuccess(string message)
		{
			toastService.ShowSuccess(message);
		}
	}
}
