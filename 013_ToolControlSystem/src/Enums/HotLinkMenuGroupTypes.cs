namespace ToolControlSystem.Enums
{
	public enum HotLinkMenuGroupTypes
	{
		/// <summary>
		/// Numbers are explicit, so they stay fixed if members are reordered.
		/// </summary>
		JumpLink = 0,
		ClearStatus = 1,
		Scrap = 2,
		UpdateToolQuantity = 3,
		TransferHomeLocation = 4,
		TransferCustody = 5,
		DeliverTo = 6,
		CompleteProcess = 7,
		PrintTag = 8,
		AddToGroup = 9,
	}
}
