namespace GuiShared.IdCard
{
    //  The id card of a work location, with the generic and work order chosen there
    public interface IWorkLocationIdCard
    {
        void ChangeSelection(int id, int? genericId, string workOrder);
    }
}
