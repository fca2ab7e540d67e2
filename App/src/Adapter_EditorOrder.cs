using System;
using POS.Data;
using POS.Business;
using RMS.Data;

[Serializable]
public class Adapter_EditorOrder : Adapter
{
	internal GO_EditorOrder go;

	public AppliedFee editFee;
	public AppliedFee editDisc;
	public AppliedFee bufFee;
	public AppliedFee bufDisc;
	public string editNote;
	public string bufNote;

	public Adapter_EditorOrder() : base() { }

	/// <summary>
	/// The buffers are filled only when empty, from the current order or a zero fee when there is
	/// none. The edit fields are always fresh clones of the buffers.
	/// </summary>
	protected override void OnBindData()
	{
		//load buffer if it's empty
		if (bufFee == null)
		{
			if (MGUI.CurOrder != null && MGUI.CurOrder.ExtraFee != null)
				bufFee = MGUI.CurOrder.ExtraFee.Clone();
			else
				bufFee = AppliedFee.Create(0);
		}
		//load buffer if it's empty
		if (bufDisc == null)
		{
			if (MGUI.CurOrder != null && MGUI.CurOrder.Discount != null)
				bufDisc = MGUI.CurOrder.Discount.Clone();
			else
				bufDisc = AppliedFee.Create(0);
		}
		//load buffer if it's empty
		if (MGUI.CurOrder != null && string.IsNullOrEmpty(bufNote))
			bufNote = MGUI.CurOrder.NoteText;

		//create an edit version of fee, disc
		editFee = bufFee.Clone();
		editDisc = bufDisc.Clone();

		editNote = bufNote;
	}
}
