// LandscapeTerrain.shader: a plain placeholder for the terrain chunks' render shader. It declares the
// properties that LandscapeColorRamp sets (the height ramp texture, the world's height range and the
// slope weight) and draws the terrain in plain white.
Shader "Landscape/Terrain"
{
    Properties
    {
        ramp ("Height Ramp", 2D) = "white" {}
        boundsY ("Bounds Y", Float) = 0
        normalOffsetWeight ("Normal Offset Weight", Float) = 0
    }

    SubShader
    {
        Tags { "RenderType" = "Opaque" }

        Pass
        {
            CGPROGRAM
            #pragma vertex vert
            #pragma fragment frag
            #include "UnityCG.cginc"

            float4 vert(float4 vertex : POSITION) : SV_POSITION
            {
                return UnityObjectToClipPos(vertex);
            }

            fixed4 frag() : SV_Target
            {
                return fixed4(1, 1, 1, 1);
            }
            ENDCG
        }
    }
}
