/*
 * Generic envelope that pairs an id and error text with a typed result.
 */
namespace KnowYourCustomer.Models
{
    public class ApiWrapper<T>
    {
        public int id { get; set; }
        public string error { get; set; }
        public T result { get; set; }
    }
}
