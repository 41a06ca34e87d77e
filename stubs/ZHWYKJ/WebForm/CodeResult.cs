// Stand-in for the maker's ZHWYKJ.WebForm.CodeResult, which can't be had here: result codes, each a
// pair of code and message.
namespace ZHWYKJ.WebForm
{
    public class CodeResult
    {
        public static readonly string[] ERROR_PARAM_MISS = new string[] { "1001", "缺少参数" };
    }
}
