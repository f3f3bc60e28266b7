<?xml version="1.0" encoding="utf-8"?>
<!-- A data dictionary of the whole schema: each table with its columns and keys. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="text" />
	<xsl:template match="/schema">
		<xsl:text>Schema </xsl:text>
		<xsl:value-of select="@name" />
		<xsl:text>&#10;</xsl:text>
		<xsl:for-each select="*/entity">
			<xsl:text>&#10;Table </xsl:text>
			<xsl:value-of select="@name" />
			<xsl:text>&#10;</xsl:text>
			<xsl:for-each select="columns/column">
				<xsl:text>  </xsl:text>
				<xsl:value-of select="@name" />
				<xsl:text> </xsl:text>
				<xsl:value-of select="@sqltype" />
				<xsl:if test="@length">(<xsl:value-of select="@length" />)</xsl:if>
				<xsl:if test="@nullable = 'false'"> not null</xsl:if>
				<xsl:if test="@pkey = 'true'"> primary key</xsl:if>
				<xsl:for-each select="../../keys/fkey/key[@name = current()/@name]">
					<xsl:text> references </xsl:text>
					<xsl:value-of select="@parent" />
				</xsl:for-each>
				<xsl:text>&#10;</xsl:text>
			</xsl:for-each>
		</xsl:for-each>
	</xsl:template>
</xsl:stylesheet>
