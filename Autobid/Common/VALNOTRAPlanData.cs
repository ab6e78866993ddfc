/*
 * Extends VALNOTRAPlan with an integer ImageIndex kept in a plain backing field without checks.
 */
namespace VALNOTRA.Autobid.Common
{
    public class VALNOTRAPlanData : VALNOTRA.Common.VALNOTRAPlan
    {
        private int _imageIndex;

        public int ImageIndex
        {
            get { return _imageIndex; }
            set { _imageIndex = value; }
        }

    }
}
