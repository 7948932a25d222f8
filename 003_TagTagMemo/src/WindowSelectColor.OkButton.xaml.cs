namespace TagTagMemo
{
}
