/*
 * Lightweight author record holding a name, an image URL and image bytes; ToString returns Name,
 * so a list shows the author's name.
 */
namespace SoltaRia.AEM.Domain
{
    public class BaseAuthorInfo
    {
        public BaseAuthorInfo()
        {

        }

        public BaseAuthorInfo(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public string ImageURL { get; set; }
        public override string ToString()
        {
            return Name;
        }
        public byte[] Image { get; set; }
    }
}
