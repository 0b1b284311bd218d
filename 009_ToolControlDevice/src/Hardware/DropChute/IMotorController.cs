/*
 * Drives a motor forward, in reverse or to a stop. Speeds are a percent of maximum and default to
 * 100.
 */
using System;

namespace ToolControlDevice.Hardware.DropChute
{
	public interface IMotorController : IDisposable
	{
		int Init(Action<bool> commandFinishedCallback);
		void Forward(uint percentOfMaxSpeed = 100);
		void Reverse(uint percentOfMaxSpeed = 100);
		void Stop();
	}
}
