/*
 * Opens or closes a drop chute, reporting each result through a callback.
 */
using System;
using ToolControlSystem;

namespace ToolControlDevice.Hardware.LockerHub.DropChute
{
	public interface IDropChuteDoors : IDisposable
	{
		void OpenChute(Action<ConditionInfo> finishedCallback);
		void CloseChute(Action<ConditionInfo> finishedCallback);
	}
}
