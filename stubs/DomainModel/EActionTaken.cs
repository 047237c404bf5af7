// Stand-in for the framework's EActionTaken enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EActionTaken
    {
        AlreadyCompleted,
        Clicked,
        Ignore,
        Remediated,
        RemindMeLater,
        Remind_later,
        RightTouched,
        UpdatedCardStatus,
    }
}
