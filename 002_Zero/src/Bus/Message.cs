namespace Zero.Bus
{
}
