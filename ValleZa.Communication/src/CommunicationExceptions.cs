/*
 * Internal class with no members beyond an empty public constructor.
 */
namespace ValleZa.Communication
{
    class CommunicationExceptions
    {
        public CommunicationExceptions()
        {
        }
    }
}
