namespace BelsaRen.Common
{
    public class WebCampaign
    {
        public string ID { get; set; }
    }
}
