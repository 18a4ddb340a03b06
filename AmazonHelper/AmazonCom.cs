namespace AmazonHelper
{
    /// <summary>
    /// The plug-in for amazon.com, whose addresses AmazonBase holds.
    /// </summary>
    public class AmazonCom : AmazonBase
    {
        public AmazonCom()
        {
            Site = "amazon.com";
        }

        public override string Name
        {
            get { return "Amazon.com"; }
        }
    }
}
