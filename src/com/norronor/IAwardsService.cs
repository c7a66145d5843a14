/*
 * Contract to show, grant and query awards by unsigned numeric id.
 */
namespace com.norronor
{
    public interface IAwardsService
    {
        void ShowAward(uint awardId);
        void GiveAward(uint awardId);
        bool HasAward(uint awardId);
    }
}
