namespace War3
{
    public class JassCodeInfo
    {
        public string Code;
        public int Line;
    }
}
