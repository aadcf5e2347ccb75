/*
 * One entry of the API's news list, with its status.
 */
namespace PelraLix.MVVM.Model
{
    public class NewsModel
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public NewsStatusEnum Status { get; set; }
    }
}
