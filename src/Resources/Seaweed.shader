// Seaweed.shader: a plain placeholder for the seaweed's render shader. AlgaeModule draws the blade mesh
// with DrawMeshInstancedProcedural and binds each chunk's instance matrices as _InstanceMatrices (a
// buffer, not a material property, so there is no Properties block); every instance is placed by its
// matrix and drawn in plain white, both sides of the ribbons. A zero matrix draws nothing.
Shader "Landscape/Seaweed"
{
    SubShader
    {
        Tags { "RenderType" = "Opaque" }
        Cull Off

        Pass
        {
            CGPROGRAM
            #pragma vertex vert
            #pragma fragment frag
            #pragma target 4.5
            #include "UnityCG.cginc"

            // One object-to-world matrix per instance, written by GrassScatter.compute.
            StructuredBuffer<float4x4> _InstanceMatrices;

            float4 vert(float4 vertex : POSITION, uint instanceID : SV_InstanceID) : SV_POSITION
            {
                float4 worldPosition = mul(_InstanceMatrices[instanceID], float4(vertex.xyz, 1.0));
                return mul(UNITY_MATRIX_VP, worldPosition);
            }

            fixed4 frag() : SV_Target
            {
                return fixed4(1, 1, 1, 1);
            }
            ENDCG
        }
    }
}
