/*
 * Callback signature that passes one untyped object, named Tag, and returns no value.
 */
namespace galriTra.Admin.Rights.Sub
{
    public delegate void OnBP(object Tag);
}
