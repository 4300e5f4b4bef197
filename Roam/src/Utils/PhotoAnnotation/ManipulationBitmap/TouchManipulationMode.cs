/*
 * Touch manipulation modes, from none through panning and scaling to scaling with rotation. With
 * no access modifier, the enum is internal.
 */
namespace Roam.Utils.PhotoAnnotation.ManipulationBitmap
{
    enum TouchManipulationMode
    {
        None,
        
        PanOnly,
        IsotropicScale,
        AnisotropicScale,
        ScaleRotate,
        ScaleDualRotate
    };
}
