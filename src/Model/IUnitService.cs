/*
 * Declares a getter and setter for the current UnitData object.
 */
namespace CoCheckApp.Model
{
    public interface IUnitService
    {
        UnitData GetUnitData();
        void SetUnitData(UnitData data);
    }
}
