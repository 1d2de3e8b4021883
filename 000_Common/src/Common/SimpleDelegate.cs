namespace Common
{
    //  An event with nothing to pass
    public delegate void SimpleDelegate();
}
