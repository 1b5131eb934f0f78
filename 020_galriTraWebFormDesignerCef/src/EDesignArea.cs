/*
 * Lists the design areas Designer and Panel, plus a Null value.
 */
namespace galriTra.WebFormDesignerCef
{    
    public enum EDesignArea
    {
        Null,
        Designer,
        Panel
    }
}
